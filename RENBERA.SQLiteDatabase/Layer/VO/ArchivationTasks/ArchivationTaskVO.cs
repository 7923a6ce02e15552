/*
 * Carries an archivation task between the stored ArchivationTaskEntity and a public value object.
 * The internal constructor reads an entity, and FillTo writes the object back into one. Flag
 * columns are stored as numbers and converted with NumberToBool and BoolToNumber. The creation
 * date is converted with DateTimeISO8601.
 */
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using System;


namespace RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks
{
    public class ArchivationTaskVO
    {
    #region Public Properties

        public Int64 Id { get; set; }

        public string Title { get; set; }

        public bool IsActive { get; set; }

        public string InputFolder { get; set; }

        public string OutputFolder { get; set; }

        public string ErrorFolder { get; set; }

        public bool SignBeforeArchivation_Enable { get; set; }

        public string SignBeforeArchivation_ProfileId { get; set; }

        public string SignBeforeArchivation_CertPath { get; set; }

        /// <summary>
        /// The password and CertPASSSoil strings are copied unchanged in both directions; this
        /// class does not transform them.
        /// </summary>
        public string SignBeforeArchivation_CertPASS { get; set; }

        public string SignBeforeArchivation_CertPASSSoil { get; set; }

        public string SignBeforeArchivation_Store_CertFingerPrint_SHA256 { get; set; }

        /// <summary>
        /// UseCertPath and UseFromCertStore are mapped independently. This class does not keep them
        /// mutually exclusive.
        /// </summary>
        public bool SignBeforeArchivation_UseCertPath { get; set; }

        public bool SignBeforeArchivation_UseFromCertStore { get; set; }

        public string TSPId { get; set; }

        public bool DocumentTimestamp_Enable { get; set; }

        public DateTime CreateDateUtc { get; set; }

    #endregion

    #region Public Constructors

        /// <summary>
        /// A task built through the public constructor starts with UseCertPath true and every other
        /// flag false.
        /// </summary>
        public ArchivationTaskVO()
        {
            SignBeforeArchivation_UseCertPath = true;
        }

    #endregion

    #region Internal Constructors

        /// <summary>
        /// Reads every column of the entity, Id and CreateDateUtc included. Each numeric flag goes
        /// through NumberToBool.
        /// </summary>
        internal ArchivationTaskVO(ArchivationTaskEntity data)
        {
            CreateDateUtc = data.CreateDateUtc.DateTimeISO8601();
            DocumentTimestamp_Enable = data.DocumentTimestamp_Enable.NumberToBool();
            Id = data.Id;
            InputFolder = data.InputFolder;
            IsActive = data.IsActive.NumberToBool();
            OutputFolder = data.OutputFolder;
            ErrorFolder = data.ErrorFolder;
            SignBeforeArchivation_CertPASS = data.SignBeforeArchivation_CertPASS;
            SignBeforeArchivation_CertPath = data.SignBeforeArchivation_CertPath;
            SignBeforeArchivation_Enable = data.SignBeforeArchivation_Enable.NumberToBool();
            SignBeforeArchivation_ProfileId = data.SignBeforeArchivation_ProfileId;
            Title = data.Title;
            TSPId = data.TSPId;
            SignBeforeArchivation_CertPASSSoil = data.SignBeforeArchivation_CertPASSSoil;
            SignBeforeArchivation_Store_CertFingerPrint_SHA256 = data.SignBeforeArchivation_Store_CertFingerPrint_SHA256;
            SignBeforeArchivation_UseCertPath = data.SignBeforeArchivation_UseCertPath.NumberToBool();
            SignBeforeArchivation_UseFromCertStore = data.SignBeforeArchivation_UseFromCertStore.NumberToBool();
        }

    #endregion

    #region Internal Methods

        /// <summary>
        /// Writes back every mapped field except Id and CreateDateUtc, so the entity keeps its own
        /// key and creation date. Booleans go through BoolToNumber. The target entity is modified
        /// in place, and it is the caller's job to store it.
        /// </summary>
        internal void FillTo(ArchivationTaskEntity data)
        {
            data.DocumentTimestamp_Enable = DocumentTimestamp_Enable.BoolToNumber();
            data.InputFolder = InputFolder;
            data.IsActive = IsActive.BoolToNumber();
            data.OutputFolder = OutputFolder;
            data.ErrorFolder = ErrorFolder;
            data.SignBeforeArchivation_CertPASS = SignBeforeArchivation_CertPASS;
            data.SignBeforeArchivation_CertPath = SignBeforeArchivation_CertPath;
            data.SignBeforeArchivation_Enable = SignBeforeArchivation_Enable.BoolToNumber();
            data.SignBeforeArchivation_ProfileId = SignBeforeArchivation_ProfileId;
            data.Title = Title;
            data.TSPId = TSPId;
            data.SignBeforeArchivation_Store_CertFingerPrint_SHA256 = SignBeforeArchivation_Store_CertFingerPrint_SHA256;
            data.SignBeforeArchivation_CertPASSSoil = SignBeforeArchivation_CertPASSSoil;
            data.SignBeforeArchivation_UseCertPath = SignBeforeArchivation_UseCertPath.BoolToNumber();
            data.SignBeforeArchivation_UseFromCertStore = SignBeforeArchivation_UseFromCertStore.BoolToNumber();
        }

    #endregion
    }
}
