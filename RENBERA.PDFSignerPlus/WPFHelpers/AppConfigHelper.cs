using System;

namespace RENBERA.PDFSignerPlus.WPFHelpers
{
    public static class AppConfigHelper
    {
        /// <summary>
        /// Adresa XML s informací o nejnovější verzi; dodává se v PDFSigner+.runtimeconfig.json
        /// (RuntimeHostConfigurationOption "UrlForDownloadUpdate" v projektu).
        /// </summary>
        public static string UrlForDownloadUpdate()
        {
            // Returns null when the key is missing or its value is not a string.
            return AppContext.GetData("UrlForDownloadUpdate") as string;
        }
    }
}
