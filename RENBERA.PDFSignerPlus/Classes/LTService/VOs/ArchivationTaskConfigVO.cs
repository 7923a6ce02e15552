/*
 * Holds one archivation task's settings in the form the LT service pipeline uses, copied from the
 * database row by Fill. Folder paths, the sign-before-archivation choices and the timestamp flag
 * come straight from the row. TSPId is converted from text to a nullable Guid by
 * Convertors.StringToNullGuid. WorkingFolder is not part of the row, so the caller must set it, as
 * LTService does before Init.
 */
using System;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using RENBERA.SQLiteDatabase.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.LTService.VOs
{
    internal class ArchivationTaskConfigVO
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string InputFolder { get; set; }
        public string OutputFolder { get; set; }
        public string ErrorFolder { get; set; }
        public string BackupFolder { get; set; }        
        public string WorkingFolder { get; set; }

        public bool SignBeforeArchivation_Enable { get; set; }

        //profile de firma
        public string SignBeforeArchivation_ProfileId { get; set; }
        //certificado personalizado
        public string SignBeforeArchivation_CertPath { get; set; }
        /// <summary>
        /// Password for the certificate file named by SignBeforeArchivation_CertPath.
        /// </summary>
        public string SignBeforeArchivation_CertPASS { get; set; }
        public string SignBeforeArchivation_Store_CertFingerPrint_SHA256 { get; set; }
        /// <summary>
        /// These two flags select the certificate source: the store entry matched by the SHA-256
        /// fingerprint, or the file path with its password.
        /// </summary>
        public bool SignBeforeArchivation_UseFromCertStore { get; set; }
        public bool SignBeforeArchivation_UseCertPath { get; set; }

        public Guid? TSPId { get; set; }

        public bool DocumentTimestamp_Enable { get; set; }

        public ArchivationTaskConfigVO() { }
        public ArchivationTaskConfigVO(ArchivationTaskVO data)
        {
            Fill(data);
        }
        
        
        /// <summary>
        /// Overwrites every mapped property. WorkingFolder and BackupFolder keep their current
        /// values.
        /// </summary>
        public void Fill(ArchivationTaskVO data)
        {
            DocumentTimestamp_Enable = data.DocumentTimestamp_Enable;
            ErrorFolder = data.ErrorFolder;
            Id = data.Id;
            InputFolder = data.InputFolder;
            OutputFolder = data.OutputFolder;
            SignBeforeArchivation_CertPASS = data.SignBeforeArchivation_CertPASS;
            SignBeforeArchivation_CertPath = data.SignBeforeArchivation_CertPath;
            SignBeforeArchivation_Enable = data.SignBeforeArchivation_Enable;
            SignBeforeArchivation_ProfileId = data.SignBeforeArchivation_ProfileId;
            SignBeforeArchivation_UseCertPath = data.SignBeforeArchivation_UseCertPath;
            SignBeforeArchivation_UseFromCertStore = data.SignBeforeArchivation_UseFromCertStore;
            Title = data.Title;
            TSPId = Convertors.StringToNullGuid(data.TSPId);
            SignBeforeArchivation_Store_CertFingerPrint_SHA256 = data.SignBeforeArchivation_Store_CertFingerPrint_SHA256;

        }
    }
}
