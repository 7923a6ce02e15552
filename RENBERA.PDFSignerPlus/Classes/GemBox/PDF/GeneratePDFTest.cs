/*
 * Writes a one-page test PDF with GemBox.Pdf to the given path. The page's media box is sized from
 * mediaBox, and its crop box is taken from cropBox. Formatted text is drawn near the top, and a
 * 2-unit stroked rectangle traces the crop box edges. The file is saved as PDF 1.7.
 */
using GemBox.Pdf;
using GemBox.Pdf.Content;
using GemBox.Pdf.Content.Colors;

namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    public class GenerateTestPDF
    {
        public static void CreateOnePage(string fileName, TestPDF_MediaBox mediaBox, TestPDF_CropBox cropBox)
        {
            PdfDocument document = new PdfDocument();
            PdfPage page = document.Pages.Add();

            // cropBox menší než mediaBox vytvoří padding

            page.SetMediaBox(mediaBox.Width, mediaBox.Height);
            // SetCropBox takes the four edges in left, bottom, right, top order, matching the
            // TestPDF_CropBox fields.
            page.SetCropBox(cropBox.Left, cropBox.Bottom, cropBox.Right, cropBox.Top);

            Add_Text(page);
            // nakreslit jednu linku kolem stránky
            PdfPathContent path = page.Content.Elements.AddPath();
            // AddRectangle takes an origin plus width and height, so these are derived from the
            // edges. For example, left 10 and right 200 give a width of 190.
            path.AddRectangle(cropBox.Left, cropBox.Bottom, cropBox.Right - cropBox.Left, cropBox.Top - cropBox.Bottom);

            PdfContentFormat format = path.Format;
            format.Stroke.IsApplied = true;
            format.Stroke.Color = new PdfColor(PdfColorSpace.DeviceRGB, 255, 0, 0);
            format.Stroke.Width = 2D;

            PdfSaveOptions options = new PdfSaveOptions() { Version = PdfVersion.Version1_7 };
            document.Save(fileName, options);
        }

        private static void Add_Text(PdfPage page)
        {
            using (var text = new PdfFormattedText())
            {
                // Font settings apply only to text appended afterwards, so each Append picks up
                // whatever family, size, style and colour is current at that point.
                text.FontFamily = new PdfFontFamily("Times New Roman");
                text.FontSize = 24;
                text.AppendLine("Hello World");

                text.FontFamily = new PdfFontFamily("Calibri");
                text.FontSize = 12;
                text.AppendLine(" with ");

                text.FontStyle = PdfFontStyle.Italic;
                text.Color = PdfColor.FromRgb(1, 0, 0);
                text.Append("GemBox.Pdf");

                text.FontStyle = PdfFontStyle.Normal;
                text.Color = PdfColor.FromRgb(0, 0, 0);
                text.Append(" component!");

                double x = 100;
                // PDF y grows upward, so subtracting from MediaBox.Top moves down the page.
                // Subtracting the text height as well places the whole block below a 100-unit
                // offset from the top.
                double y = page.MediaBox.Top - 100 - text.Height;

                page.Content.DrawText(text, new PdfPoint(x, y));
            }
        }

    }
}
