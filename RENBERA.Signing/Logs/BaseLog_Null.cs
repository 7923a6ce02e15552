/*
 * Implements IBaseLog with every call discarded, so code can log unconditionally without checking
 * for a missing logger. One shared instance is exposed through Default, and ASICSign falls back to
 * it when it is given a null log. Format strings are never evaluated, so arguments that would make
 * string.Format throw in BaseLog cause no error here.
 */
namespace RENBERA.Signing.Logs
{
    public class BaseLog_Null : IBaseLog
    {
        /// <summary>
        /// Default always returns the single instance created in the static field; the type holds
        /// no state, so that instance is shared by all callers.
        /// </summary>
        public static BaseLog_Null Default
        {
            get { return _default; }
        }

        public BaseLog_Null()
        {

        }

        public void Log(string eventTitle, string message)
        {
            
        }

        public void Log<T>(string eventTitle, string format, T arg0)
        {
            
        }

        public void Log<T, T2>(string eventTitle, string format, T arg0, T2 arg1)
        {
            
        }

        public void Log<T, T2, T3>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2)
        {
            
        }

        public void Log<T, T2, T3, T4>(string eventTitle, string format, T arg0, T2 arg1, T3 arg2, T4 arg3)
        {
            
        }

        public void Log(string eventTitle, string format, params object[] args)
        {
            
        }

        public void Log(string message)
        {
            
        }

        public void Log<T>(string format, T arg0)
        {
            
        }

        public void Log<T, T2>(string format, T arg0, T2 arg1)
        {
            
        }

        public void Log<T, T2, T3>(string format, T arg0, T2 arg1, T3 arg2)
        {
            
        }

        public void Log<T, T2, T3, T4>(string format, T arg0, T2 arg1, T3 arg2, T4 arg3)
        {
            
        }

        public void Log(string format, params object[] args)
        {
            
        }

        static BaseLog_Null _default = new BaseLog_Null();
    }
}
