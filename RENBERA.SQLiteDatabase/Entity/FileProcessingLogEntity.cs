namespace RENBERA.SQLiteDatabase.Entity
{
    /// <summary>
    /// WasSuccessfull is a 0/1 flag; the date columns hold UTC text in the DateTimeISO8601 format.
    /// </summary>
    public class FileProcessingLogEntity
    {
        public const string CONST_TableName = "FileProcessingLog";

        public long Id { get; set; }
        public long FileProcessingId { get; set; }
        public byte State { get; set; }
        public byte WasSuccessfull { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetail { get; set; }
        public string ValidationLog { get; set; }
        public string SignLog { get; set; }
        public long FileSize { get; set; }
        public string DocumentValidToUtc { get; set; }
        public string CreateDateUtc { get; set; }
    }
}
