/*
 * Converts a Word-format document to PDF with GemBox.Document at the requested PDF conformance
 * level, through the shared Default instance or a new one.
 */
using System;
using GemBox.Document;

namespace RENBERA.PDFSignerPlus.Classes {
    public class ConvertDocToPdf {
        public static ConvertDocToPdf Default = new ConvertDocToPdf();

        public ConvertDocToPdf() {
            
        }

        public void Convert(string srcFile, string destFile, PdfConformanceLevel pdfType) {

            try {
                // Save Word document to the PDF file format.
                var saveOptions = new PdfSaveOptions();
                saveOptions.ConformanceLevel = pdfType;

                DocumentModel.Load(srcFile).Save(destFile, saveOptions);
            }
            catch (Exception ex) {
                // Any load or save failure is rethrown as ConvertDocToPdf_Exception, with the
                // original kept as the inner exception.
                throw new ConvertDocToPdf_Exception($"Convert to pdf fail: \"{ex.Message}\"", ex);
            }


        }
    }
}
