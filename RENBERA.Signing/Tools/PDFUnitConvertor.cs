using System;

namespace RENBERA.Signing.Tools
{
    /// <summary>
    /// Converts millimetres to PDF points (72 per inch) multiplied by a scale factor. The shared
    /// instance from Get uses factor 1, giving plain points.
    /// </summary>
    public class PDFUnitConvertor
    {
        private readonly double _customUnitSize;

        private static readonly PDFUnitConvertor _instance = new PDFUnitConvertor();

        public static PDFUnitConvertor Get()
        {
            return _instance;
        }

        /// <summary>
        /// Constant is based on this: https://en.wikipedia.org/wiki/Adobe_PDF#Pixel-based_units
        /// </summary>
        public const double CONST_PointsPerMM = 2.8346456692913;

        /// <summary>
        /// Constant is based on this: https://en.wikipedia.org/wiki/Adobe_PDF#Pixel-based_units
        /// </summary>
        public const double CONST_InchMM = 25.4;

        public static PDFUnitConvertor GetFromDPI(double dpi)
        {
            // dpi / 25.4 / (72 / 25.4) reduces to dpi / 72. At 144 dpi the factor is 2, so 10 mm
            // gives about 56.69 units.
            return new PDFUnitConvertor(dpi / CONST_InchMM / CONST_PointsPerMM);
        }

        /// <summary>
        /// This is using pdf inch = 1/72 * user points (2.83464566929 points).
        /// </summary>
        /// <param name="customUnitSize">Jednotková velikost jako 2.83464566929 pro převod do PDF a 1 pro normální systém jednotek</param>
        public PDFUnitConvertor(double customUnitSize = 1)
        {
            _customUnitSize = customUnitSize;
        }

        public int MM_to_InchPoints(int size)
        {
            // Rounds to the nearest whole unit: 10 mm gives 28.35 points, returned as 28.
            return (int)Math.Round(size * CONST_PointsPerMM * _customUnitSize);
        }

        public double MM_to_InchPoints(double size)
        {
            return size * CONST_PointsPerMM * _customUnitSize;
        }
        public int InchPoints_to_MM(int size)
        {
            // Rounds up, unlike the forward conversion, so an integer round trip can grow. For
            // example, 1 mm becomes 3 points, which gives 1.06 and comes back as 2 mm.
            return (int)Math.Ceiling(size / (CONST_PointsPerMM * _customUnitSize));
        }

        public double InchPoints_to_MM(double size)
        {
            return size / (CONST_PointsPerMM * _customUnitSize);
        }

    }
}
