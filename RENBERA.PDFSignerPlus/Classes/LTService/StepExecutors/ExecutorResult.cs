/*
 * Carries the outcome of one processing step: skipped, finished with a new file state, or failed.
 * It can also hold a wait flag and extra data. Each constructor sets exactly one outcome and
 * resets every other field.
 */
using System;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    struct ExecutorResult
    {
        public ProcessedFileVO ResultState { get; private set; }
        public object AdditionalData { get; private set; }
        public bool Skip { get; private set; }
        public bool Wait { get; private set; }
        public bool IsError
        {
            get
            {
                // Error is derived rather than stored: any result built with a non-null exception
                // counts as an error.
                return Exception != null;
            }
        }
        public Exception Exception { get; private set; }
        /// <summary>
        /// Set by the error constructor. It tells failures reported as permanent, such as
        /// StepPermanentException in the conversion step, apart from all other exceptions.
        /// </summary>
        public bool IsPermanentException { get; private set; }

        public ExecutorResult(bool skip)
        {
            Exception = null;
            IsPermanentException = false;
            ResultState = null;
            Skip = skip;
            AdditionalData = null;
            Wait = false;
        }

        public ExecutorResult(ProcessedFileVO resultState)
        {
            Exception = null;
            IsPermanentException = false;
            ResultState = resultState;
            Skip = false;
            AdditionalData = null;
            Wait = false;
        }
        public ExecutorResult(Exception ex, bool isPermanent)
        {
            Exception = ex;
            IsPermanentException = isPermanent;
            ResultState = null;
            Skip = false;
            AdditionalData = null;
            Wait = false;
        }

        /// <summary>
        /// Because this is a struct, the method changes the variable it is called on and returns a
        /// copy. Use the returned value, as in new ExecutorResult(vo).Set_Wait(true).
        /// </summary>
        public ExecutorResult Set_Wait(bool wait)
        {
            Wait = wait;
            return this;
        }
        public ExecutorResult Set_AdditionalData(object data)
        {
            AdditionalData = data;
            return this;
        }

        public override string ToString()
        {
            StringBuilder stbReturn = new StringBuilder();
            stbReturn.AppendFormat("skip:{0}", Skip);
            stbReturn.AppendFormat(", IsError: {0}", IsError);
            stbReturn.AppendFormat(", IsPermanent: {0}", IsPermanentException);

            // The message is read only when IsError is true, so a result without an error never
            // dereferences a null exception.
            stbReturn.AppendFormat(", Ex MSG: {0}", IsError ? Exception.Message : string.Empty);

            return stbReturn.ToString();

        }
    }
}
