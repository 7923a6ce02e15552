using System;

namespace RENBERA.PDFSignerPlus.Models.SignResultModels
{
    /// <summary>
    /// Řádek protokolu podepisování (okno SignResultWindow)
    /// </summary>
    public class SignResultItem_Model
    {
        public string File { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// No initializer, so it stays null unless a caller sets it.
        /// </summary>
        public Exception Exception { get; set; }
        public bool Success { get; set; }
    }
}
