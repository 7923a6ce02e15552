/*
 * Carries one file's processing record between FileProcessingEntity and a public value object. It
 * holds the original, temporary, error, backup and output file names, plus State and
 * LastDoneState. The enums are stored as bytes, and the success flag as a number. Neither the
 * internal constructor nor FillTo touches CurrentFilesize, so that value exists only on the VO,
 * set by whoever uses it.
 */
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using System;

namespace RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs
{
    public class FileProcessingVO
    {
    #region Public Properties

        public Int64 Id { get; set; }

        public Int64 ArchivationTaskId { get; set; }

        public string OriginalFilename { get; set; }

        public string TemporalFilename { get; set; }

        public string ErrorFilename { get; set; }

        public string BackupFilename { get; set; }

        public string OutputFilename { get; set; }

        public bool WasSuccessfull { get; set; }

        public eFileProcessingState State { get; set; }

        /// <summary>
        /// Stored as its own byte column alongside State.
        /// </summary>
        public eFileProcessingState LastDoneState { get; set; }

        public DateTime CreateDateUtc { get; set; }

        public Int64 CurrentFilesize { get; set; }

    #endregion

    #region Public Constructors

        public FileProcessingVO()
        {

        }

    #endregion

    #region Internal Constructors

        /// <summary>
        /// Both enum casts are unchecked, so an unknown stored number yields an undefined
        /// eFileProcessingState value.
        /// </summary>
        internal FileProcessingVO(FileProcessingEntity data)
        {
            CreateDateUtc = data.CreateDateUtc.DateTimeISO8601();
            Id = data.Id;
            ArchivationTaskId = data.ArchivationTaskId;
            OriginalFilename = data.OriginalFilename;
            TemporalFilename = data.TemporalFilename;
            ErrorFilename = data.ErrorFilename;
            OutputFilename = data.OutputFilename;
            BackupFilename = data.BackupFilename;

            State = (eFileProcessingState) data.State;
            LastDoneState = (eFileProcessingState)data.LastDoneState;
            WasSuccessfull = data.WasSuccessfull.NumberToBool();
        }

    #endregion

    #region Internal Methods

        /// <summary>
        /// Writes everything except Id, CreateDateUtc and CurrentFilesize. Both states are narrowed
        /// to bytes.
        /// </summary>
        internal void FillTo(FileProcessingEntity data)
        {
            data.ArchivationTaskId = ArchivationTaskId;
            data.OriginalFilename = OriginalFilename;
            data.State = (byte)State;
            data.LastDoneState = (byte)LastDoneState;
            data.TemporalFilename = TemporalFilename;
            data.BackupFilename = BackupFilename;
            data.ErrorFilename = ErrorFilename;
            data.OutputFilename = OutputFilename;
            data.WasSuccessfull = WasSuccessfull.BoolToNumber();
        }

    #endregion
    }
}
