using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Rozdělení PDF na jednostránkové soubory do zvolené složky (jméno_1.pdf, jméno_2.pdf ...)
    /// </summary>
    public class PdfSplitter
    {
        /// <summary>
        /// Progress (po každé stránce)
        /// </summary>
        public event EventHandler<ProgressEventArgs> EventProgressFileConvert = (sender, e) => { };

        /// <summary>
        /// Never reset: after a cancel, a later Run on a readable file returns an empty list.
        /// </summary>
        private bool _cancel;

        public PdfSplitter()
        { }

        public void CancelRun()
        {
            _cancel = true;
        }

        /// <summary>
        /// Výsledek po stránkách; soubor, který nejde otevřít, dá jeden neúspěšný výsledek
        /// </summary>
        public List<SplitResult> Run(string file, string destFolder)
        {
            List<SplitResult> ret = new List<SplitResult>();
            PdfDocument input;
            // A file that cannot be opened gives one failed result carrying the source path, not
            // one per page.
            try
            {
                input = PdfReader.Open(file, PdfDocumentOpenMode.Import);
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError(ex);
                ret.Add(new SplitResult(false, file, ex.Message));
                return ret;
            }

            // The using starts only after a successful open, so it never receives an unassigned
            // document.
            using (input)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                // Cancel is checked before each page; pages already written stay on disk and stay
                // in the returned list.
                for (int index = 0; index < input.PageCount && !_cancel; index++)
                {
                    // Names are 1-based: page index 0 of "a.pdf" becomes "a_1.pdf".
                    string outFile = FileHelper.FindNotExist_FileName(Path.Combine(destFolder, $"{name}_{index + 1}.pdf"));
                    try
                    {
                        using (PdfDocument output = new PdfDocument())
                        {
                            // Each page file keeps the PDF version of the source.
                            output.Version = input.Version;
                            output.AddPage(input.Pages[index]);
                            output.Save(outFile);
                        }
                        ret.Add(new SplitResult(true, outFile, $"Strana {index + 1}"));
                    }
                    catch (Exception ex)
                    {
                        LogGlobal.Get().LogError(ex);
                        // A page whose save fails is still listed with its target path and error,
                        // and the loop goes on with the next page.
                        ret.Add(new SplitResult(false, outFile, ex.Message));
                    }

                    // Raised for failed pages too; Page is 1-based, so Page == Total marks the
                    // last page.
                    EventProgressFileConvert(this, new ProgressEventArgs(index + 1, input.PageCount)); //progress event
                }
            }

            return ret;
        }

        /// <summary>
        /// Výsledek jedné stránky (ToolSplit_ResultWindow_ViewModel.ResultItem_Model)
        /// </summary>
        public class SplitResult
        {
            public bool Success { get; private set; }
            public string File { get; private set; }
            public string Message { get; private set; }

            public SplitResult(bool success, string file, string message)
            {
                Success = success;
                File = file;
                Message = message;
            }
        }

        #region eventargs
        public class ProgressEventArgs : EventArgs
        {
            public int Page { get; private set; }
            public int Total { get; private set; }
            public ProgressEventArgs(int page, int total)
            {
                Page = page;
                Total = total;
            }
        }
        #endregion eventargs
    }
}
