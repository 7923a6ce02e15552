namespace RENBERA.SQLiteDatabase.EntityForSelect.FileProcessingLogEntities
{
    /// <summary>
    /// Radek gridu: sloupce FileProcessingLog (stejne nazvy) + alias ATaskId; nema vlastni tabulku.
    /// </summary>
    public class FileProcessingLogListItem
    {
        /// <summary>
        /// ErrorDetail, ValidationLog and SignLog are left out, so a grid query need not read those
        /// columns.
        /// </summary>
        public long Id { get; set; }
        public long ATaskId { get; set; }
        public long FileProcessingId { get; set; }
        public byte State { get; set; }
        public byte WasSuccessfull { get; set; }
        public string ErrorMessage { get; set; }
        public long FileSize { get; set; }
        public string DocumentValidToUtc { get; set; }
        public string CreateDateUtc { get; set; }
    }
}
