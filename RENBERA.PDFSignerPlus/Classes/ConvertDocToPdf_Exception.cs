using System;

namespace RENBERA.PDFSignerPlus.Classes
{
    /// <summary>
    /// Selhani prevodu dokumentu (Word) na PDF
    /// </summary>
    public class ConvertDocToPdf_Exception : Exception
    {
        /// <summary>
        /// Keeps the underlying failure as InnerException, so the original cause reaches the logs.
        /// </summary>
        public ConvertDocToPdf_Exception(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
