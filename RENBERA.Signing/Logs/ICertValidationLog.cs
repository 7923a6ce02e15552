namespace RENBERA.Signing.Logs
{
    /// <summary>
    /// Log of certificate chain validation.
    /// </summary>
    public interface ICertValidationLog
    {
        void Log(string message);
        /// <summary>
        /// PDFSign passes the subject common name of the certificate the message is about as
        /// certName.
        /// </summary>
        void Log(string certName, string message);
    }
}
