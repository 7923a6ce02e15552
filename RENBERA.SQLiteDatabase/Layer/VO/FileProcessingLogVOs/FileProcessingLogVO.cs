/*
 * Carries one processing log entry between FileProcessingLogEntity and a public value object. The
 * internal constructor reads every column, and FillTo writes the editable ones back. The enum
 * state is cast to and from a byte, and the success flag goes through NumberToBool and
 * BoolToNumber. Dates convert through DateTimeISO8601.
 */
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.EntityForSelect.FileProcessingLogEntities;
using RENBERA.SQLiteDatabase.Helpers;
using System;

namespace RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs
{
    public class FileProcessingLogVO
    {
    #region Public Properties

        public Int64 Id { get; set; }

        public eFileProcessingLogState State { get; set; }

        public Int64 FileProcessingId { get; set; }

        public Int64 FileSize { get; set; }

        public bool WasSuccessfull { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorDetail { get; set; }

        public string ValidationLog { get; set; }

        public string SignLog { get; set; }

        public DateTime? DocumentValidToUTC { get; set; }

        public DateTime CreateDateUtc { get; set; }

    #endregion

    #region Public Constructors

        public FileProcessingLogVO()
        {

        }

    #endregion

    #region Internal Constructors

        internal FileProcessingLogVO(FileProcessingLogEntity data)
        {
            CreateDateUtc = data.CreateDateUtc.DateTimeISO8601();
            Id = data.Id;
            ErrorMessage = data.ErrorMessage;
            FileProcessingId = data.FileProcessingId;
            // The enum cast is not range-checked, so a stored number outside
            // eFileProcessingLogState becomes an undefined enum value.
            State = (eFileProcessingLogState) data.State;
            WasSuccessfull = data.WasSuccessfull.NumberToBool();
            ErrorDetail = data.ErrorDetail;
            FileSize = data.FileSize;
            ValidationLog = data.ValidationLog;
            SignLog = data.SignLog;

            // The null-conditional operator keeps null when the entity has no valid-to date, and
            // the VO property stays null.
            DocumentValidToUTC = data.DocumentValidToUtc?.DateTimeISO8601();
        }

    #endregion

    #region Internal Methods

        /// <summary>
        /// Leaves Id and CreateDateUtc untouched on the entity. State is narrowed to a byte, so the
        /// enum values must fit in 0 to 255.
        /// </summary>
        internal void FillTo(FileProcessingLogEntity data)
        {
            data.ErrorMessage = ErrorMessage;
            data.FileProcessingId = FileProcessingId;
            data.State = (byte)State;
            data.WasSuccessfull = WasSuccessfull.BoolToNumber();
            data.ErrorDetail = ErrorDetail;
            data.FileSize = FileSize;
            data.SignLog = SignLog;
            data.ValidationLog = ValidationLog;

            // A missing date is written as null rather than converted. A present date is converted
            // with DateTimeISO8601.
            data.DocumentValidToUtc = DocumentValidToUTC.HasValue ? DocumentValidToUTC.Value.DateTimeISO8601() : null;
        }

    #endregion
    }
}
