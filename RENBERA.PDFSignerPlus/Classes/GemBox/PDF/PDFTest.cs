/*
 * Loads the PDF at the given path and returns its form field names in the order the document lists
 * them. Each name is also written to Trace wrapped in quotes and followed by a comma.
 */
using GemBox.Pdf.Forms;
using GemBox.Pdf;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    public class TestOthersTools
    {
        public static List<string> FormFieldNames(string fileName)
        {
            var ret = new List<string>();

            Trace.WriteLine("Pdf file formfields");
            // Loaded with default options, unlike the read-only options used by
            // ImageFromPdfGenerator. The using block disposes the document once the list is
            // returned.
            using (PdfDocument document = PdfDocument.Load(fileName))
            {

                foreach (PdfField item in document.Form.Fields)
                {
                    ret.Add(item.Name);

                    Trace.WriteLine($"\"{item.Name}\",");
                }

                return ret;
            }
        }
    }
}
