/*
 * Collects timestamped log entries in memory, each with a title and a message, and returns them as
 * an array or as one newline-joined text. Every Log overload builds a LogItem whose title is the
 * instance prefix followed by either the given title or the default title, so subclasses only set
 * the prefix and default in their constructors. Formatted overloads hand their arguments to
 * string.Format, so a format that refers to a missing argument index throws FormatException and
 * nothing is recorded. Entries remain until Clear is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Signing.Logs
{
    public class BaseLog: IBaseLog
    {
        /// <summary>
        /// With an empty prefix, titles appear exactly as passed.
        /// </summary>
        public BaseLog()
        {
            _eventTitleDefault = "General";
            _eventTitlePrefix = string.Empty;
        }

        /// <summary>
        /// prefix is placed before every title; for example, prefix "X - " and title "Init" give "X
        /// - Init".
        /// </summary>
        public BaseLog(string prefix, string titleDefault = "General")
        {
            _eventTitleDefault = titleDefault;
            _eventTitlePrefix = prefix;
        }

        /// <summary>
        /// Each entry is rendered through LogItem.ToString, which itself spans two lines, so
        /// entries are separated by single newlines inside a multi-line text.
        /// </summary>
        public string GetLog_AsString()
        {
            return string.Join("\n", GetLog());
        }

        /// <summary>
        /// ToArray returns a copy, so later logging does not change an array already handed out.
        /// </summary>
        public LogItem[] GetLog()
        {
            return _log.ToArray();
        }

		public void Clear()
		{
            _log.Clear();
		}

		public void Log(string eventTitle, string message)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, message));
        }

        /// <summary>
        /// The generic overloads with one to four arguments format exactly like the params overload
        /// below.
        /// </summary>
        public void Log<T>(string eventTitle, string format, T arg0)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, string.Format(format, arg0)));
        }

        public void Log<T, T2>(string eventTitle, string format, T arg0, T2 arg1)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, string.Format(format, arg0, arg1)));
        }

        public void Log<T, T2, T3>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, string.Format(format, arg0, arg1, arg2)));
        }

        public void Log<T, T2, T3, T4>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2, T4 arg3)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, string.Format(format, arg0, arg1, arg2, arg3)));
        }

        /// <summary>
        /// Because titled and untitled overloads both start with a string, a call whose second
        /// argument is a string, such as Log("Init", "{0} files", 3), binds to a titled overload
        /// with title "Init", while Log("{0} files", 3) uses the default title.
        /// </summary>
        public void Log(string eventTitle, string format, params object[] args)
        {
            _log.Add(new LogItem(_eventTitlePrefix + eventTitle, string.Format(format, args)));
        }

        /// <summary>
        /// A call with two strings, Log(a, b), selects the title-and-message overload above rather
        /// than formatting a with b, because the non-generic overload wins.
        /// </summary>
        public void Log(string message)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, message));
        }

        public void Log<T>(string format, T arg0)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, string.Format(format, arg0)));
        }

        public void Log<T, T2>(string format, T arg0, T2 arg1)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, string.Format(format, arg0, arg1)));
        }

        public void Log<T, T2, T3>(string format, T arg0, T2 arg1, T3 arg2)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, string.Format(format, arg0, arg1, arg2)));
        }

        public void Log<T, T2, T3, T4>(string format, T arg0, T2 arg1, T3 arg2, T4 arg3)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, string.Format(format, arg0, arg1, arg2, arg3)));
        }

        public void Log(string format, params object[] args)
        {
            _log.Add(new LogItem(_eventTitlePrefix + _eventTitleDefault, string.Format(format, args)));
        }

        /// <summary>
        /// These are protected so derived logs such as ASICLog and CAdESLog can overwrite them in
        /// their constructors after the base constructor has run.
        /// </summary>
        protected string _eventTitleDefault;
        protected string _eventTitlePrefix;

        /// <summary>
        /// Clear empties this list in place.
        /// </summary>
        private List<LogItem> _log = new List<LogItem>();
    }
}
