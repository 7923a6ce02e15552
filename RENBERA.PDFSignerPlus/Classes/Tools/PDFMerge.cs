using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Sloučení PDF souborů (v daném pořadí) do jednoho
    /// </summary>
    public class PDFMerge
    {
        /// <summary>
        /// Progress (po sloučení každého souboru)
        /// </summary>
        public event EventHandler<ProgressEventArgs> EventProgressFileMerge = (sender, e) => { };

        /// <summary>
        /// Never reset, so an instance cancelled once makes every later Run return without saving.
        /// </summary>
        private bool _cancel;

        public PDFMerge()
        { }

        public void CancelRun()
        {
            _cancel = true;
        }

        /// <summary>
        /// Stránky všech souborů za sebou do outFile; po zrušení se výsledný soubor nezapíše
        /// </summary>
        public void Run(string[] files, string outFile)
        {
            // Pages are gathered in memory and written only by the final Save, so a failure or a
            // cancel partway leaves outFile untouched.
            using (PdfDocument output = new PdfDocument())
            {
                foreach (var file in files)
                {
                    // Cancel is checked before each file, so the file already being read finishes
                    // first; returning here skips Save.
                    if (_cancel)
                        return;

                    try
                    {
                        // Pages can only be added to another document from one opened in Import
                        // mode.
                        using (PdfDocument input = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                        {
                            foreach (PdfPage page in input.Pages)
                                output.AddPage(page);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first unreadable file stops the merge with its name in the message;
                        // later files are not read and nothing is saved.
                        throw new Exception($"Soubor \"{file}\" nelze sloučit: {ex.Message}", ex);
                    }

                    EventProgressFileMerge(this, new ProgressEventArgs(file)); //progress event
                }

                output.Save(outFile);
            }
        }

        #region eventargs
        public class ProgressEventArgs : EventArgs
        {
            public string FileName { get; private set; }
            public ProgressEventArgs(string fileName)
            {
                FileName = fileName;
            }
        }
        #endregion eventargs
    }
}
