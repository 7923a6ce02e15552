/*
 * Holds the state of one file as it passes through the archivation steps, tied to its database row
 * by DBId. A step builds a new instance from the previous one with the copy constructor and
 * changes only the fields it affects.
 */
using System;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
using System.Text;
using RENBERA.SQLiteDatabase.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.LTService.VOs
{
    internal class ProcessedFileVO
    {
        public long DBId;
        public string OriginalFilename;
        public string WorkingFilename;

        public string OutputFilename;
        public string ErrorFilename;
        public string BackupFilename;
        /// <summary>
        /// Size of the current working file. The database-row constructor does not set it, so it
        /// starts at 0 there.
        /// </summary>
        public long FileSize;
        public DateTime? DocumentValidToDate = null;

        public ProcessedFileVO() { }

        /// <summary>
        /// Copies field by field, so a step's result leaves the state it was given unchanged.
        /// </summary>
        public ProcessedFileVO(ProcessedFileVO data)
        {
            BackupFilename = data.BackupFilename;
            DBId = data.DBId;
            ErrorFilename = data.ErrorFilename;
            OriginalFilename = data.OriginalFilename;
            OutputFilename = data.OutputFilename;
            WorkingFilename = data.WorkingFilename;
            FileSize = data.FileSize;
            DocumentValidToDate = data.DocumentValidToDate;
        }
        /// <summary>
        /// The row's TemporalFilename becomes WorkingFilename. FileSize and DocumentValidToDate
        /// keep their defaults.
        /// </summary>
        public ProcessedFileVO(FileProcessingVO data)
        {
            DBId = data.Id;
            OriginalFilename = data.OriginalFilename;
            WorkingFilename = data.TemporalFilename;
            OutputFilename = data.OutputFilename;
            ErrorFilename = data.ErrorFilename;
            BackupFilename = data.BackupFilename;
        }

        /// <summary>
        /// Gives a one-line summary for logs; FileSize is not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stbReturn = new StringBuilder();
            stbReturn.AppendFormat("id:{0}", DBId);
            stbReturn.AppendFormat(", OriginalFName: {0}", OriginalFilename);
            stbReturn.AppendFormat(", WorkingFName: {0}", WorkingFilename);
            stbReturn.AppendFormat(", OutputFName: {0}", OutputFilename);
            stbReturn.AppendFormat(", ErrorFName: {0}", ErrorFilename);
            stbReturn.AppendFormat(", BackupFName: {0}", BackupFilename);
            stbReturn.AppendFormat(", DocumentValidToDate: {0}", DocumentValidToDate);

            return stbReturn.ToString();
        }
    }
}
