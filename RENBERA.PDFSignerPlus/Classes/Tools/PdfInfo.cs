using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Informace o PDF souboru
    /// </summary>
    public static class PdfInfo
    {
        public static int PagesCount(string file)
        {
            // Open errors are not caught here and reach the caller.
            using (PdfDocument document = PdfReader.Open(file, PdfDocumentOpenMode.Import))
            {
                return document.PageCount;
            }
        }
    }
}
