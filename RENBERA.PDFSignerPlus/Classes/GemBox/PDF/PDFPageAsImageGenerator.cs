/*
 * Renders pages of a PDF file, given by path, to image streams and reports each page's visible
 * size, using GemBox.Pdf. Every call reopens the file read-only under one static lock, which
 * serialises loading and rendering across all instances. Failures are logged through LogGlobal and
 * replaced by fallback values (0, PdfPageInfo.Default, Stream.Null, an empty array). The
 * enumerable methods are the exception: they let errors propagate to their consumer. Public page
 * numbers are 1-based, while Helper_GetPage takes a zero-based index. Each returned stream is a
 * temp file deleted when the caller disposes it.
 */
using RENBERA.PDFSignerPlus.Utils;
using GemBox.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{    
    // https://services.gemboxsoftware.com/4.4/examples.aspx?product=pdf&language=cs#PageRenderPdfExample

    public class ImageFromPdfGenerator : IImageFromPdfGenerator
    {

        /// <summary>
        /// Static, so two generators for different files still cannot load or render at the same
        /// time.
        /// </summary>
        private static readonly Object obj_lock = new Object();

        private string _input;
        /// <summary>
        /// There are 25.4 mm per inch and 72 PDF units per inch, so one unit is about 0.3528 mm.
        /// </summary>
        private const double MMPerUserSpace = 25.4 / 72.0;

        // Create the PdfLoadOptions class with the ReadOnly property set to true.
        PdfLoadOptions _pdfLoadOptions;

        /// <summary>
        /// Only stores the path and the read-only load options. The file is not opened until a
        /// method runs, so a missing or bad file surfaces later as a logged error.
        /// </summary>
        public ImageFromPdfGenerator(string input)
        {
            this._pdfLoadOptions = new PdfLoadOptions() { ReadOnly = true };
            this._input = input;            
        }

        public int Get_PageCount()
        {
            lock (obj_lock)
            {
                try
                {
                    using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                    {
                        int pageNum = document.Pages.Count;
                        return pageNum;
                    }
                }                    
                catch (Exception ex)
                {                    
                    LogGlobal.Get().LogError(ex);
                    // 0 is returned both when loading fails and when the document has no pages.
                    return 0;
                }
            }
        }
        /// <summary>
        /// pageNumber je 1-based
        /// </summary>
        public PdfPageInfo Get_PageInfo(int pageNumber)
        {
            lock (obj_lock)
            {
                try
                {
                    using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                    {
                        // Converts the 1-based number to an index. An out-of-range page throws,
                        // and the catch then returns the shared Default instance, whose pageNumber
                        // is -1.
                        PdfPageInfo ret = Helper_CreatePageInfo(document.Pages[pageNumber - 1], pageNumber);
                        document.Unload();
                        return ret;
                    }
                }
                catch (Exception ex)
                {                    
                    LogGlobal.Get().LogError(ex);
                    return PdfPageInfo.Default;
                }


            }
        }

        /// <summary>
        /// pole pageNumbers[] je 1-based
        /// </summary>
        public PdfPageInfo[] Get_PageInfos(int[] pageNumbers)
        {
            // If a page fails partway through, the catch keeps the infos already added. For
            // example, [1, 99] on a 5-page file returns only page 1's info.
            List<PdfPageInfo> ret = new List<PdfPageInfo>(pageNumbers.Length);
            lock (obj_lock)
            {
                try
                {
                    using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                    {
                        for (int pageLoop = 0; pageLoop < pageNumbers.Length; pageLoop++)
                        {
                            PdfPageInfo info = Helper_CreatePageInfo(document.Pages[pageNumbers[pageLoop] - 1], pageNumbers[pageLoop]);
                            ret.Add(info);
                        }
                        document.Unload();
                    }
                }
                catch (Exception ex)
                {                    
                    LogGlobal.Get().LogError(ex);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// pageNumber je 1-based
        /// </summary>        
        public Stream Get_Page(int page, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png)
        {
            lock (obj_lock)
            {
                try
                {
                    using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                    {
                        // The returned FileStream is independent of the document, so it stays
                        // readable after the using block disposes the document.
                        Stream ret = Helper_GetPage(document, page - 1, quality, format).stream;
                        document.Unload();
                        return ret;
                    }
                }
                catch (Exception ex)
                {                    
                    LogGlobal.Get().LogError(ex);
                    return Stream.Null;
                }
            }
        }

        /// <summary>
        /// Get all render pages --synchronous method
        /// </summary>        
        public  (int pageNumber, PdfPageInfo info,  Stream stream)[] Get_PagesAll(int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png)
        {
            try
            {
                var enumerable = Get_PagesEnumerableAll(quality, format);
                // ToArray runs the whole iterator, including its lock and load, right here. An
                // exception from any page discards every earlier result and yields the empty array
                // below.
                return enumerable.ToArray();
            }
            catch (Exception ex)
            {                
                LogGlobal.Get().LogError(ex);
            }

            return Array.Empty<(int pageNumber, PdfPageInfo info, Stream stream)>();
        }

        /// <summary>
        /// Get render pages --synchronous method
        /// pageNumbers are 1-based
        /// </summary>        
        public (int pageNumber, PdfPageInfo info, Stream stream)[] Get_Pages(int[] pageNumbers, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png)
        {
            try
            {
                var enumerable = Get_PagesEnumerable(pageNumbers, quality, format);                               
                return enumerable.ToArray();
            }
            catch (Exception ex)
            {                
                LogGlobal.Get().LogError(ex);
            }

            return Array.Empty<(int pageNumber, PdfPageInfo info, Stream stream)>();
        }


        /// <summary>
        /// Get render page enumerable -- synchronous
        /// </summary>
        public IEnumerable<(int pageNumber, PdfPageInfo info, Stream stream)> Get_PagesEnumerableAll(int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png)
        {
            // Because this is an iterator, nothing runs until the first MoveNext. The lock is then
            // held while the consumer is suspended between pages, until enumeration finishes or
            // the enumerator is disposed. Until then, every other call on any instance blocks.
            lock (obj_lock)
            {
                using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                {
                    // The counter is advanced only after the yield resumes. Unload runs after each
                    // page is handed out, releasing loaded content before the next render.
                    for (int pageLoop = 0; pageLoop < document.Pages.Count;)
                    {
                        int pageIndex = pageLoop;
                        (int pageNumber, Stream stream) renderResult = Helper_GetPage(document, pageIndex, quality, format);                        
                        PdfPageInfo pageInfo = Helper_CreatePageInfo(document.Pages[pageIndex], pageIndex + 1);
                        yield return (pageIndex + 1, pageInfo, renderResult.stream);                        
                        document.Unload();
                        pageLoop++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Get render page enumerable -- synchronous
        /// PageNumbers are 1-base
        /// </summary>
        public IEnumerable<(int pageNumber, PdfPageInfo info, Stream stream)> Get_PagesEnumerable(int[] pageNumbers, int quality = 128, ImageSaveFormat format = ImageSaveFormat.Png)
        {
            lock (obj_lock)
            {
                using (PdfDocument document = PdfDocument.Load(_input, _pdfLoadOptions))
                {
                    for (int pageLoop = 0; pageLoop < pageNumbers.Length;)
                    {
                        // Each requested number is converted to an index. An invalid entry throws
                        // out of MoveNext, because this method has no catch.
                        int pageIndex = pageNumbers[pageLoop] - 1;
                        (int pageNumber, Stream stream) renderResult = Helper_GetPage(document, pageIndex, quality, format);
                        PdfPageInfo pageInfo = Helper_CreatePageInfo(document.Pages[pageIndex], pageIndex + 1);
                        yield return (pageIndex + 1, pageInfo, renderResult.stream);                        
                        document.Unload();
                        pageLoop++;
                    }
                }
            }
        }


        /// <summary>
        /// Page je zero-based
        /// </summary>
        private (int pageNumber, Stream stream) Helper_GetPage(PdfDocument document, int page, int quality, ImageSaveFormat format)
        {
            // quality is used as the DPI on both axes. For example, a 612-unit (8.5 inch) wide
            // page at the default 128 gives 1088 pixels.
            ImageSaveOptions imageSaveOptions = new ImageSaveOptions()
            {
                Format = format,
                PageNumber = page,
                PixelFormat = PixelFormat.Format32bppPArgb,
                DpiX = quality,
                DpiY = quality
            };

            // GetTempFileName creates an empty file, which is reopened exclusively with
            // DeleteOnClose. Disposing the returned stream therefore also removes the file.
            var fs = new FileStream(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.None, bufferSize: 4096, FileOptions.DeleteOnClose);
            document.Save(fs, imageSaveOptions);
            // The stream is rewound after writing so the caller reads the image from its first
            // byte.
            fs.Position = 0;

            // Returns the 1-based page number alongside the stream.
            return (page + 1, fs);
        }

        /// <summary>
        /// PixelWidth and PixelHeight are the visible size in PDF units rounded up, not scaled by
        /// DPI, so they match rendered pixels only at 72 DPI. For example, 595.3 becomes 596. The
        /// millimetre sizes go through PDFUnitConvertor with the page's UserUnit and are also
        /// rounded up.
        /// </summary>
        private static PdfPageInfo Helper_CreatePageInfo(PdfPage pi, int pageNumber)
        {
            var visiblePageSize = GetVisiblePageSize(pi);

            var c = new Signing.Tools.PDFUnitConvertor(pi.UserUnit);

            PdfPageInfo ret = new PdfPageInfo()
            {
                pageNumber = pageNumber,
                PixelWidth = (int)Math.Ceiling(visiblePageSize.width),
                PixelHeight = (int)Math.Ceiling(visiblePageSize.height),
                MMWidth = (float)Math.Ceiling(c.InchPoints_to_MM(visiblePageSize.width)),
                MMHeight = (float)Math.Ceiling(c.InchPoints_to_MM(visiblePageSize.height)),
            };
            return ret;
        }


        /// <summary>
        /// Viditelna oblast stranky, zavisla na rotaci
        /// applyPdfRotation --> aplikuje se rotace stranky ulozena v PDF
        /// </summary>
        public static (double width, double height) GetVisiblePageSize(PdfPage pi, bool applyPdfRotation = true)
        {
            // The size starts from the crop/media intersection. Rotation is applied only when
            // requested, which is the default.
            var ret = GetVisiblePageSizeInternal(pi);

            if (applyPdfRotation)
            {
                ret = ApplyPdfPageRotation(ret, pi.Rotate);
            }

            return ret;
        }

        /// <summary>
        /// viditelna oblast stranky, nezavis na rotaci
        /// </summary>        
        private static (double width, double height) GetVisiblePageSizeInternal(PdfPage pi)
        {
            double cleft = pi.CropBox.Left;
            double cright = pi.CropBox.Right;
            double cbottom = pi.CropBox.Bottom;
            double ctop = pi.CropBox.Top;
            double mleft = pi.MediaBox.Left;
            double mright = pi.MediaBox.Right;
            double mbottom = pi.MediaBox.Bottom;
            double mtop = pi.MediaBox.Top;

            double w;
            double h;

            double w_crop = cright - cleft;
            double h_crop = ctop - cbottom;

            // Both crop dimensions are truncated to int before the check, so a crop box less than
            // one unit wide or tall counts as empty and the media box is used instead.
            if ((int)w_crop != 0 && (int)h_crop != 0)
            {
                // Intersects the crop box with the media box. For example, crop (0,0,500,800) with
                // media (0,0,612,792) gives 500 x 792.
                double low_x = Math.Max(cleft, mleft);
                double low_y = Math.Max(cbottom, mbottom);
                double up_x = Math.Min(cright, mright);
                double up_y = Math.Min(ctop, mtop);

                // real page dimensions fit into media-box (in most cases)
                // --- apply crop-box
                w = up_x - low_x;
                h = up_y - low_y;
            }
            else
            {                
                // use media-box dimensions
                w = mright - mleft;
                h = mtop - mbottom;
            }

            return (w, h);
        }

        /// <summary>
        /// Pri otoceni o 90 nebo 270 stupnu se prohodi sirka a vyska
        /// </summary>
        private static (double width, double height) ApplyPdfPageRotation((double width, double height) widthHeight, int pdfRotation)
        {
            // Only exactly 90 and 270 swap the dimensions. For example, 595 x 842 with Rotate 90
            // becomes 842 x 595. Every other value, including 180, comes back unchanged.
            switch (pdfRotation)
            {
                case 90:
                case 270:
                    return (widthHeight.height, widthHeight.width);
                default:
                    return widthHeight;
            }
        }
    }
}
