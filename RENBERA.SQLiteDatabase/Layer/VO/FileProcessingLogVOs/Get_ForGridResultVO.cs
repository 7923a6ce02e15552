/*
 * Represents one row of the log grid, built only from a FileProcessingLogListItem. It adds the
 * task id ATaskId and omits the detail, validation and sign logs. There is no FillTo, so the
 * mapping runs one way only, from the list item into the VO.
 */
using RENBERA.SQLiteDatabase.EntityForSelect.FileProcessingLogEntities;
using RENBERA.SQLiteDatabase.Helpers;
using System;

namespace RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs
{
    public class Get_ForGridResultVO
    {
        public Int64 Id { get; set; }

        public Int64 ATaskId { get; set; }

        public eFileProcessingLogState State { get; set; }

        public Int64 FileProcessingId { get; set; }

        public Int64 FileSize { get; set; }

        public bool WasSuccessfull { get; set; }

        public string ErrorMessage { get; set; }

        public DateTime? DocumentValidToUtc { get; set; }

        public DateTime CreateDateUtc { get; set; }

        public Get_ForGridResultVO()
        {

        }

        internal Get_ForGridResultVO(FileProcessingLogListItem data)
        {
            Id = data.Id;
            ATaskId = data.ATaskId;
            CreateDateUtc = data.CreateDateUtc.DateTimeISO8601();
            ErrorMessage = data.ErrorMessage;
            FileProcessingId = data.FileProcessingId;
            Id = data.Id;
            // The state cast is unchecked, and a null DocumentValidToUtc stays null through the
            // null-conditional call below.
            State = (eFileProcessingLogState)data.State;
            WasSuccessfull = data.WasSuccessfull.NumberToBool();
            FileSize = data.FileSize;
            DocumentValidToUtc = data.DocumentValidToUtc?.DateTimeISO8601();
        }
    }
}
