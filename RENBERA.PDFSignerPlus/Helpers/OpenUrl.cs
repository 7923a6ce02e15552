using System.Diagnostics;

namespace RENBERA.PDFSignerPlus.Helpers
{
    public static class OpenUrl
    {
        /// <summary>
        /// Otevře adresu nebo soubor programem systému (prohlížeč, prohlížeč PDF)
        /// </summary>
        public static void Open(string urlOrPath)
        {
            Process.Start(new ProcessStartInfo(urlOrPath) { UseShellExecute = true });
        }
    }
}
