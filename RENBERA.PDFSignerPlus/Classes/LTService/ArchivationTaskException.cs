using System;

namespace RENBERA.PDFSignerPlus.Classes.LTService
{
    /// <summary>
    /// Archivacni ulohu nelze zpracovat (chybi slozka, neznamy stav)
    /// </summary>
    public class ArchivationTaskException : Exception
    {
        /// <summary>
        /// Thrown by the service for a missing folder or for a state with no successor.
        /// </summary>
        public ArchivationTaskException(string message) : base(message) { }
    }
}
