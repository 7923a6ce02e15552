/*
 * Contract for reading page counts and sizes from a PDF and rendering its pages to image streams,
 * implemented by ImageFromPdfGenerator. Page numbers are 1-based. quality is the render DPI and
 * defaults to 128 with PNG output. The array methods materialise every result at once, while the
 * enumerable methods yield one page at a time. Each returned stream belongs to the caller.
 */
using GemBox.Pdf;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    public interface IImageFromPdfGenerator
    {
        int Get_PageCount();

        PdfPageInfo Get_PageInfo(int pageNumber);

        PdfPageInfo[] Get_PageInfos(int[] pageNumbers);
        /// <summary>
        /// page is 1-based here, matching the other members.
        /// </summary>
        Stream Get_Page(int page, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png);

        (int pageNumber, PdfPageInfo info, Stream stream)[] Get_Pages       (int[] pageNumbers, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png);
        (int pageNumber, PdfPageInfo info, Stream stream)[] Get_PagesAll    (int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png);

        /// <summary>
        /// Lazy: the implementation holds its lock between yielded pages, so enumerate fully or
        /// dispose the enumerator promptly.
        /// </summary>
        IEnumerable<(int pageNumber, PdfPageInfo info, Stream stream)> Get_PagesEnumerable   (int[] pageNumbers, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png);        
        IEnumerable<(int pageNumber, PdfPageInfo info, Stream stream)> Get_PagesEnumerableAll(int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png);
    }
}
