using RENBERA.Signing.Logs;

namespace RENBERA.Signing.PDF.Logs
{
    /// <summary>
    /// Sets the default event title and the "PDF - " prefix; both fields come from BaseLog.
    /// </summary>
    public class PDFLog : BaseLog
    {
        public PDFLog()
            : base()
        {
            _eventTitleDefault = "General";
            _eventTitlePrefix = "PDF - ";
        }
    }
}
