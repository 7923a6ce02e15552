namespace RENBERA.Signing.Logs
{
    /// <summary>
    /// Log of signing events (title + message).
    /// </summary>
    public interface IBaseLog
    {
        /// <summary>
        /// When both arguments are strings, Log(a, b) binds to this non-generic title + message
        /// overload, not to Log&lt;T&gt;(format, arg0). C# prefers the non-generic method when
        /// parameter types are equal.
        /// </summary>
        void Log(string eventTitle, string message);
        void Log<T>(string eventTitle, string format, T arg0);
        void Log<T, T2>(string eventTitle, string format, T arg0, T2 arg1);
        void Log<T, T2, T3>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2);
        void Log<T, T2, T3, T4>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2, T4 arg3);
        /// <summary>
        /// The params overloads take calls with more than the typed arguments; the generic
        /// overloads avoid boxing up to four arguments.
        /// </summary>
        void Log(string eventTitle, string format, params object[] args);
        void Log(string message);
        void Log<T>(string format, T arg0);
        void Log<T, T2>(string format, T arg0, T2 arg1);
        void Log<T, T2, T3>(string format, T arg0, T2 arg1, T3 arg2);
        void Log<T, T2, T3, T4>(string format, T arg0, T2 arg1, T3 arg2, T4 arg3);
        void Log(string format, params object[] args);
    }
}
