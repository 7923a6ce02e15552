using System;

namespace RENBERA.PDFSignerPlus.Utils
{
    public static class ExceptionsHelper
    {
        /// <summary>
        /// Rozbalí AggregateException s jedinou vnitřní výjimkou (i vnořené).
        /// </summary>
        public static Exception RemoveAgregateException(Exception ex)
        {
            // Stops at an AggregateException with zero or several inner exceptions and returns it
            // unchanged. A null argument returns null.
            while (ex is AggregateException agr && agr.InnerExceptions.Count == 1)
            {
                ex = agr.InnerExceptions[0];
            }
            return ex;
        }
    }
}
