using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Signing.Logs;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Utils
{
    /// <summary>
    /// Zápis logů knihovny podepisování do logu událostí aplikace.
    /// </summary>
    public static class Helper_Log
    {
        public static void Log(CertValid_LogItem[] items) { Write("Ověření certifikátu", items); }
        public static void Log_PDFSigning(LogItem[] items) { Write("PAdES", items); }
        public static void Log_CAdESSigning(LogItem[] items) { Write("CAdES", items); }
        public static void Log_ASICSigning(LogItem[] items) { Write("ASiC", items); }
        public static void Log_XAdESSigning(LogItem[] items) { Write("XAdES", items); }
        public static void Log_ZPMZSigning(LogItem[] items) { Write("ZPMZ", items); }

        /// <summary>
        /// Log a chybový soubor konvertoru pdf2pdf (po neúspěšné konverzi) do daného logu.
        /// </summary>
        public static void Log_pdf2pdf(LogBase log, ConvertorPDFToPdfA convertor, string file)
        {
            // Both the log file and the error file are written, each only if it exists.
            foreach (string f in new[] { convertor.GetLogFileName(), convertor.GetErrorFileName() })
            {
                if (File.Exists(f))
                {
                    // The whole file goes into one error entry, headed by the source file and the
                    // log file name.
                    log.LogError("pdf2pdf \"" + file + "\" " + Path.GetFileName(f) + ":\n" + File.ReadAllText(f));
                }
            }
        }

        static void Write<T>(string group, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                // One info line per item, using the item's ToString. The bracketed group tells the
                // sources apart in the shared appEvents log.
                LogAppEvents.Get().LogInfo("[" + group + "] " + item);
            }
        }
    }
}
