using System;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    /// <summary>
    /// Chyba kroku, kterou nema smysl opakovat: soubor jde do chybove slozky
    /// </summary>
    public class StepPermanentException : Exception
    {
        /// <summary>
        /// Thrown where repeating the step cannot help. Executors turn it into an ExecutorResult
        /// with isPermanent set to true.
        /// </summary>
        public StepPermanentException(string message) : base(message) { }

        public StepPermanentException(string message, Exception innerException) : base(message, innerException) { }
    }
}
