using RENBERA.Shared.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using PAdES = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using ZPMZ = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Prevod PDF na PDF/A externim konvertorem pdf2pdf (ve slozce aplikace pdf2pdf\pdf2pdf.exe).
    /// Konvertor zapise vedle vystupu log a pri chybe i chybovy soubor (Helper_Log.Log_pdf2pdf je zaloguje, volajici je mazou).
    /// Mimo Windows je konvertorem skript pdf2pdf/pdf2pdf (stand-in, stubs/pdf2pdf), spousteny pres sh.
    /// </summary>
    public class ConvertorPDFToPdfA
    {
        public enum eDocumentType
        {
            pdfa_1a,
            pdfa_1b,
            pdfa_2a,
            pdfa_2b,
            pdfa_2u,
            pdfa_3a,
            pdfa_3b,
            pdfa_3u,
        }

        public static TypeMapper<PAdES.SignSettingsVO.eConversionPdfToPdfType, eDocumentType> DocumentTypeFromProfilePAdESMapper = new TypeMapper<PAdES.SignSettingsVO.eConversionPdfToPdfType, eDocumentType>();
        public static TypeMapper<ZPMZ.SignSettingsVO.eConversionPdfToPdfaType, eDocumentType> DocumentTypeFromProfileZPMZMapper = new TypeMapper<ZPMZ.SignSettingsVO.eConversionPdfToPdfaType, eDocumentType>();

        /// <summary>
        /// Builds both mappers by name. "pdfa_2b" minus its first five characters is "2b", which
        /// gives "PdfA2b". A missing member in either profile enum makes Enum.Parse throw and the
        /// type cannot be used.
        /// </summary>
        static ConvertorPDFToPdfA()
        {
            // urovne PDF/A maji v profilech stejna jmena (PdfA2b -> pdfa_2b)
            foreach (eDocumentType type in Enum.GetValues<eDocumentType>())
            {
                string name = "PdfA" + type.ToString().Substring(5);
                DocumentTypeFromProfilePAdESMapper.Add(Enum.Parse<PAdES.SignSettingsVO.eConversionPdfToPdfType>(name), type);
                DocumentTypeFromProfileZPMZMapper.Add(Enum.Parse<ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(name), type);
            }
        }

        string _logFile;
        string _errorFile;

        public string GetLogFileNameBy(string outputFile)
        {
            // For "x.pdf" this gives "x.pdf.pdf2pdf.log". The error file gets ".pdf2pdf.err" the
            // same way.
            return outputFile + ".pdf2pdf.log";
        }

        public string GetLogFileName()
        {
            return _logFile;
        }

        public string GetErrorFileName()
        {
            return _errorFile;
        }

        public void Convert(string input, string output, eDocumentType type)
        {
            // Set before the process starts, so callers can delete these files even when
            // conversion throws.
            _logFile = GetLogFileNameBy(output);
            _errorFile = output + ".pdf2pdf.err";

            string converter = FileHelper.Get_FilePath_AssemblyRoot(OperatingSystem.IsWindows() ? @"pdf2pdf\pdf2pdf.exe" : "pdf2pdf/pdf2pdf");
            var psi = new ProcessStartInfo(OperatingSystem.IsWindows() ? converter : "/bin/sh") { UseShellExecute = false, CreateNoWindow = true };
            // Outside Windows the script path becomes the first argument to /bin/sh.
            if (!OperatingSystem.IsWindows())
                psi.ArgumentList.Add(converter);
            // The level is passed with a hyphen, for example pdfa_2b becomes "pdfa-2b".
            // ArgumentList quotes paths containing spaces.
            foreach (string arg in new[] { "-cl", type.ToString().Replace('_', '-'), "-lg", _logFile, "-er", _errorFile, input, output })
                psi.ArgumentList.Add(arg);

            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                // Success needs both exit code 0 and an existing output file.
                if (p.ExitCode != 0 || !File.Exists(output))
                    throw new Exception($"pdf2pdf: konverze \"{input}\" na {type} selhala (kód {p.ExitCode})");
            }
        }
    }
}
