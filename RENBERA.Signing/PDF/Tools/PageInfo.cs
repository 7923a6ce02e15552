using System;
using System.IO;
using System.Linq;
using RENBERA.Signing.Classes.Primitives;
using SBPDF;

namespace RENBERA.Signing.PDF.Tools
{
    /// <summary>
    /// Rozměry stránky tak, jak je zobrazena (s otočením), v bodech PDF.
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// Index stránky od 0.
        /// </summary>
        public int Number;
        public int Width;
        public int Height;
        public double WidthReal;
        public double HeightReal;
        public Point_TD PageOffset;
    }

    /// <summary>
    /// The callback can set Cancel through the ref parameter.
    /// </summary>
    public delegate void PDFInfoReaderProgress(object Sender, int Percent, ref bool Cancel);

    /// <summary>
    /// Čte stránky PDF pro volbu pozice podpisu.
    /// </summary>
    public class PDFInfoReader : IDisposable
    {
        TElPDFDocument _document;
        Stream _stream;

        public static PDFInfoReader Create(string file, PDFInfoReaderProgress progress)
        {
            // The reader owns both the stream and the document, and Dispose releases them.
            var reader = new PDFInfoReader { _stream = File.OpenRead(file), _document = new TElPDFDocument() };
            reader._document.Open(reader._stream);
            bool cancel = false;
            // Progress is reported once, at 100, after the whole document has been opened.
            progress?.Invoke(reader, 100, ref cancel);
            return reader;
        }

        public int Get_TotalPageCount()
        {
            return _document.PageCount;
        }

        public PageInfo[] Get_PageInfos()
        {
            return Enumerable.Range(0, Get_TotalPageCount()).Select(Get_PageInfo).ToArray();
        }

        public PageInfo Get_PageInfo(int pageIndex)
        {
            var pi = _document.get_PageInfos(pageIndex);
            var vps = Others.GetVisiblePageSize(pi);
            // At 90 or 270 degrees the page is shown sideways, so width and height are swapped.
            // For example, a 595x842 crop box with Rotate 90 gives 842x595. Any other value keeps
            // the order.
            bool swap = pi.Rotate == 90 || pi.Rotate == 270;
            double w = swap ? vps.pageCropDimension.Height : vps.pageCropDimension.Width;
            double h = swap ? vps.pageCropDimension.Width : vps.pageCropDimension.Height;
            // Width and Height are rounded, while the Real values keep fractions. PageOffset is
            // the unrotated crop corner.
            return new PageInfo { Number = pageIndex, WidthReal = w, HeightReal = h, Width = (int)Math.Round(w), Height = (int)Math.Round(h), PageOffset = vps.pageOffset };
        }

        public void Dispose()
        {
            // The document is disposed before the stream it was opened from.
            _document?.Dispose();
            _stream?.Dispose();
        }
    }

    /// <summary>
    /// Obdélník v celých jednotkách (pro SignaturePositionCalculator).
    /// </summary>
    public struct VisibleRectangle
    {
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// OffsetX2 and OffsetY2 are offset plus size, one past the last unit.
        /// </summary>
        public int OffsetX2 { get => OffsetX + Width; }
        public int OffsetY2 { get => OffsetY + Height; }

        public VisibleRectangle(int offsetX, int offsetY, int width, int height)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Čísla stránek: "3", "1,3,5", "2-7" (interval nejvýše 65000), lze kombinovat.
    /// </summary>
    public static class PdfPageNumbersParser
    {
        public const int CONST_MaxInterval = 65000;

        public static bool IsValidFormat(string pages)
        {
            return Parse(pages) != null;
        }

        /// <summary>
        /// Vrátí čísla stránek (od 1), při chybném zápisu null.
        /// </summary>
        public static int[] Parse(string pages)
        {
            if (string.IsNullOrWhiteSpace(pages))
            {
                return null;
            }
            var result = new System.Collections.Generic.List<int>();
            foreach (var part in pages.Split(','))
            {
                var range = part.Split('-');
                // Each comma part must be a number or "a-b" starting at 1 or more. An empty part,
                // "3-" or "-2" makes the whole input invalid.
                if (range.Length > 2 || !int.TryParse(range[0].Trim(), out int from) || from < 1)
                {
                    return null;
                }
                int to = from;
                // The limit stops a span like "1-2000000000" from building a huge list. A span
                // allows up to 65001 pages.
                if (range.Length == 2 && (!int.TryParse(range[1].Trim(), out to) || to < from || to - from > CONST_MaxInterval))
                {
                    return null;
                }
                // Order and duplicates are kept: "3,1-2,3" gives 3,1,2,3.
                result.AddRange(Enumerable.Range(from, to - from + 1));
            }
            return result.ToArray();
        }
    }
}
