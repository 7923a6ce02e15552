/*
 * Holds one immutable log entry with its title, its message and the UTC time it was created, and
 * renders it as local time and title, with the message on the following line.
 */
using System;

namespace RENBERA.Signing.Logs
{
    public readonly struct LogItem
    {
        public readonly DateTime DateUtc;
        public readonly string EventTitle;
        public readonly string Message;

        public LogItem(string eventTitle, string message)
        {
            DateUtc = DateTime.UtcNow;
            Message = message;
            EventTitle = eventTitle;
        }

        public override string ToString()
        {
            return string.Format("{0,15}  - {1} \n {2}", DateUtc.ToLocalTime().ToString(), EventTitle, Message);
        }
    }
}
