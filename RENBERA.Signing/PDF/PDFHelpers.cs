/*
 * Static helpers for PDF signing that convert sizes and areas between inch points and millimetres,
 * find the last document-timestamp entry in a signature layout, and read per-page geometry from a
 * SecureBlackbox PDF document. Each method works only on its arguments and the class keeps no
 * state, so calls can happen in any order.
 */
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.PDF.Tools;
using static RENBERA.Signing.PDF.Tools.Others;
using RENBERA.Signing.Tools;
using System.Diagnostics;

namespace RENBERA.Signing.PDF
{
    public static class PDFHelpers
    {
        /// <summary>
        /// Width and height are converted one at a time through the supplied converter. The Area_TD
        /// overloads below also convert both offsets, so all four values end up in the same unit.
        /// </summary>
        public static Dimension_TD Convert_InchPoints_to_MM(RENBERA.Signing.Tools.PDFUnitConvertor pdfUC, Dimension_TD size)
        {                       
            return new Dimension_TD(width: pdfUC.InchPoints_to_MM(size.Width),  height: pdfUC.InchPoints_to_MM(size.Height));
        }

        /// <summary>
        /// Inverse of the method above, again applied to each dimension separately.
        /// </summary>
        public static Dimension_TD Convert_MM_to_InchPoints(RENBERA.Signing.Tools.PDFUnitConvertor pdfUC, Dimension_TD size)
        {
            return new Dimension_TD(width: pdfUC.MM_to_InchPoints(size.Width), height: pdfUC.MM_to_InchPoints(size.Height));
        }

        public static Area_TD Convert_InchPoints_to_MM(RENBERA.Signing.Tools.PDFUnitConvertor pdfUC, Area_TD area)
        {
            return new Area_TD(offset_X: pdfUC.InchPoints_to_MM(area.OffsetX),
                             offset_Y: pdfUC.InchPoints_to_MM(area.OffsetY),
                             width: pdfUC.InchPoints_to_MM(area.Width), height: pdfUC.InchPoints_to_MM(area.Height));
        }

        public static Area_TD Convert_MM_to_InchPoints(RENBERA.Signing.Tools.PDFUnitConvertor pdfUC, Area_TD area)
        {
            return new Area_TD(offset_X: pdfUC.MM_to_InchPoints(area.OffsetX),
                               offset_Y: pdfUC.MM_to_InchPoints(area.OffsetY),
                               width: pdfUC.MM_to_InchPoints(area.Width), height: pdfUC.MM_to_InchPoints(area.Height));
        }


        /// <summary>
        /// Scans from the end and returns the position of the last DocumentTsp entry. When there is
        /// none, or the array is empty, the loop runs out and -1 comes back. Example: [X,
        /// DocumentTsp, Y] gives 1.
        /// </summary>
        public static int GetIndex_LastDTsp(PDFSign.eSignatureLayout[] signatureLayout)
        {
            int idx = signatureLayout.Length - 1;
            for (; idx >=0 ; idx--)
            {
                if (signatureLayout[idx] == PDFSign.eSignatureLayout.DocumentTsp)
                    return idx;

            }
            // Reached only after idx has dropped below zero, so this always returns -1.
            return idx;
        }

        /// <summary>
        /// Delegates to Others.GetVisiblePageSize with the page's info. It traces the crop size and
        /// offset, then returns that same result unchanged.
        /// </summary>
        public static VisiblePageSize GetVisiblePageDimension(SBPDF.TElPDFDocument document, int pageIndex)
        {
            var visibleRectangle = Others.GetVisiblePageSize(document.get_PageInfos(pageIndex));

            Trace.WriteLine($"VisiblePageSize: crop dimension: w/h {visibleRectangle.pageCropDimension.Width}/{visibleRectangle.pageCropDimension.Height}");
            Trace.WriteLine($"VisiblePageSize: offset point  : x/y {visibleRectangle.pageOffset.OffsetX}/{visibleRectangle.pageOffset.OffsetY}");

            return visibleRectangle;
        }


        /// <summary>
        /// Returns the page info's UserUnit as is.
        /// </summary>
        public static double GetCustomPageUnit(SBPDF.TElPDFDocument document, int pageIndex)
        {
            return document.get_PageInfos(pageIndex).UserUnit;
        }
    }
}
