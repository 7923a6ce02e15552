namespace RENBERA.SQLiteDatabase.Entity
{
    /// <summary>
    /// The byte flags follow the 0/1 convention; CreateDateUtc is UTC text in the DateTimeISO8601
    /// format.
    /// </summary>
    public class FileProcessingEntity
    {
        public const string CONST_TableName = "FileProcessing";

        public long Id { get; set; }
        public long ArchivationTaskId { get; set; }
        public string OriginalFilename { get; set; }
        public string TemporalFilename { get; set; }
        public string ErrorFilename { get; set; }
        public string BackupFilename { get; set; }
        public string OutputFilename { get; set; }
        public byte WasSuccessfull { get; set; }
        public byte State { get; set; }
        public byte LastDoneState { get; set; }
        public string CreateDateUtc { get; set; }
    }
}
