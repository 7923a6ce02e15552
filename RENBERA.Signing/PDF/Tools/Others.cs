using System;
using System.IO;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.Tools;
using SBPDF;

namespace RENBERA.Signing.PDF.Tools
{
    /// <summary>
    /// Viditelná část stránky: rozměr ořezové oblasti (CropBox) a její počátek, v bodech PDF.
    /// </summary>
    public struct VisiblePageSize
    {
        public Dimension_TD pageCropDimension;
        public Point_TD pageOffset;

        public VisiblePageSize(Dimension_TD cropDimension, Point_TD offset)
        {
            pageCropDimension = cropDimension;
            pageOffset = offset;
        }
    }

    public static class Others
    {
        public const double CONST_DefaultImageDPI = 96;

        public static VisiblePageSize GetVisiblePageSize(TElPDFPageInfo pageInfo)
        {
            // Size is the upper-right corner minus the lower-left one. The offset keeps the
            // lower-left corner, because a crop box need not start at 0,0.
            return new VisiblePageSize(new Dimension_TD(pageInfo.CropURX - pageInfo.CropLLX, pageInfo.CropURY - pageInfo.CropLLY),
                                       new Point_TD(pageInfo.CropLLX, pageInfo.CropLLY));
        }

        /// <summary>
        /// Rozměr obrázku v mm (při 96 DPI), bez obrázku 0x0.
        /// </summary>
        public static Dimension_TD GetImageDimensionsMM(string imageFile)
        {
            // A missing or empty path gives 0x0 instead of an error, so callers can lay out a
            // signature without an image.
            if (string.IsNullOrEmpty(imageFile) || !File.Exists(imageFile))
            {
                return new Dimension_TD(0, 0);
            }
            return GetImageDimensionsMM(ImageData.Read(File.ReadAllBytes(imageFile)));
        }

        internal static Dimension_TD GetImageDimensionsMM(ImageData img)
        {
            // Pixels are converted to inches at 96 DPI, then to mm. For example, 192 px is 2
            // inches.
            return new Dimension_TD(img.Width * PDFUnitConvertor.CONST_InchMM / CONST_DefaultImageDPI, img.Height * PDFUnitConvertor.CONST_InchMM / CONST_DefaultImageDPI);
        }
    }
}
