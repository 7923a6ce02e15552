/*
 * Implements ICertValidationLog by discarding both kinds of Log call; the Default instance is
 * created once and can be passed wherever a validation log is required but not wanted.
 */
namespace RENBERA.Signing.Logs
{
    public class CertValidationLog_Null : ICertValidationLog
    {
        public static CertValidationLog_Null Default
        {
            get { return _default; }
        }

        public void Log(string message)
        {

        }

        public void Log(string eventTitle, string message)
        {

        }

        static CertValidationLog_Null _default = new CertValidationLog_Null();
    }
}
