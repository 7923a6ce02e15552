namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    /// <summary>
    /// MediaBox testovacího PDF (GenerateTestPDF), v bodech od 0,0
    /// </summary>
    public class TestPDF_MediaBox
    {
        /// <summary>
        /// Values are in PDF points, 72 per inch, so a Width of 612 is 8.5 inches.
        /// </summary>
        public double Width;
        public double Height;
    }

    /// <summary>
    /// CropBox testovacího PDF (GenerateTestPDF), v bodech
    /// </summary>
    public class TestPDF_CropBox
    {
        public double Left;
        public double Bottom;
        public double Right;
        public double Top;
    }
}
