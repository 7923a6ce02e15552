/*
 * Holds a page's visible width and height in PDF units and millimetres, both rounded up, plus its
 * 1-based number. Default keeps pageNumber at -1.
 */
namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    public class PdfPageInfo
    {
        public static readonly PdfPageInfo Default = new PdfPageInfo();

        public int PixelWidth;
        public int PixelHeight;

        public float MMWidth;
        public float MMHeight;
        public int pageNumber = -1;
    }
}
