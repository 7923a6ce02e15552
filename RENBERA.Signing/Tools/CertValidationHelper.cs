using SBCertValidator;

namespace RENBERA.Signing.Tools
{
    public static class CertValidationHelper
    {
        /// <summary>
        /// Text of the certificate validator log.
        /// </summary>
        public static string GetLoggerString(TElX509CertificateValidatorLogger logger)
        {
            // A null logger yields an empty string instead of throwing.
            return logger?.Log.Text ?? string.Empty;
        }
    }
}
