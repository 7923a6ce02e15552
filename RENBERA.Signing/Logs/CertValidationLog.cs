/*
 * Records certificate-validation messages in memory, each tagged with a certificate name and
 * stamped with the UTC time it was created, and returns them as an array or as newline-joined
 * text. A message logged without a name is tagged "NoCertName".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Signing.Logs
{
    public class CertValidationLog : ICertValidationLog
    {
        public string GetLog_AsString()
        {
            return string.Join("\n", GetLog());
        }

        public CertValid_LogItem[] GetLog()
        {
            return _log.ToArray();
        }

        public void Clear()
        {
            _log.Clear();
        }

        public void Log(string message)
        {
            _log.Add(new CertValid_LogItem("NoCertName", message));
        }

        public void Log(string certName, string message)
        {
            _log.Add(new CertValid_LogItem(certName, message));
        }

        List<CertValid_LogItem> _log = new List<CertValid_LogItem>();
    }

    /// <summary>
    /// This entry is immutable, and DateUtc is read from the clock in the constructor, so it
    /// reflects the moment the entry was logged.
    /// </summary>
    public readonly struct CertValid_LogItem
    {
        public readonly DateTime DateUtc;
        public readonly string CertName;
        public readonly string Message;

        public CertValid_LogItem(string CertName, string message)
        {
            DateUtc = DateTime.UtcNow;
            Message = message;
            this.CertName = CertName;
        }

        /// <summary>
        /// Converts the stored UTC time to local time for display and spreads the entry over three
        /// lines: time, certificate name and message; {0,15} right-aligns the time in at least 15
        /// characters.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0,15}  \n CertName: {1} \n {2}", DateUtc.ToLocalTime().ToString(), CertName, Message);
        }
    }
}
