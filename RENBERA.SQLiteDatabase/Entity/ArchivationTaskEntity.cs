namespace RENBERA.SQLiteDatabase.Entity
{
    /// <summary>
    /// The byte properties hold 0/1 flags in the convention of Convertors. CreateDateUtc holds UTC
    /// text as written by DateTimeISO8601.
    /// </summary>
    public class ArchivationTaskEntity
    {
        public const string CONST_TableName = "ArchivationTask";

        public long Id { get; set; }
        public string Title { get; set; }
        public byte IsActive { get; set; }
        public string InputFolder { get; set; }
        public string OutputFolder { get; set; }
        public string ErrorFolder { get; set; }
        public byte SignBeforeArchivation_Enable { get; set; }
        public string SignBeforeArchivation_ProfileId { get; set; }
        public string SignBeforeArchivation_CertPath { get; set; }
        public string SignBeforeArchivation_CertPASS { get; set; }
        public string SignBeforeArchivation_CertPASSSoil { get; set; }
        public string SignBeforeArchivation_Store_CertFingerPrint_SHA256 { get; set; }
        public byte SignBeforeArchivation_UseCertPath { get; set; }
        public byte SignBeforeArchivation_UseFromCertStore { get; set; }
        public string TSPId { get; set; }
        public byte DocumentTimestamp_Enable { get; set; }
        public string CreateDateUtc { get; set; }
    }
}
