// Stand-in for GemBox.Pdf (not available here): loading a PDF, its pages and their boxes (read with PDFsharp),
// and page "rendering" for previews: a renderer can't be had, so Save(stream, ImageSaveOptions) writes a blank
// white PNG image of the page's visible size at the given DPI (whatever the format asked for).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using PdfSharp.Pdf.IO;

namespace GemBox.Pdf
{
    public class PdfLoadOptions
    {
        public bool ReadOnly { get; set; }
    }

    public enum ImageSaveFormat
    {
        Png,
        Jpeg
    }

    public enum PixelFormat
    {
        Format32bppPArgb
    }

    public class ImageSaveOptions
    {
        public ImageSaveFormat Format { get; set; }
        /// <summary>Stránka od 0.</summary>
        public int PageNumber { get; set; }
        public PixelFormat PixelFormat { get; set; }
        public double DpiX { get; set; } = 96;
        public double DpiY { get; set; } = 96;
    }

    public struct PdfRectangle
    {
        public double Left;
        public double Bottom;
        public double Right;
        public double Top;
    }

    public partial class PdfPage
    {
        public PdfRectangle MediaBox { get; internal set; }
        public PdfRectangle CropBox { get; internal set; }
        public int Rotate { get; internal set; }
        public double UserUnit { get; internal set; }
    }

    public partial class PdfPages
    {
        readonly List<PdfPage> _pages = new List<PdfPage>();

        internal PdfPages(IEnumerable<PdfPage> pages)
        {
            _pages.AddRange(pages);
        }

        public int Count => _pages.Count;

        public PdfPage this[int index] => _pages[index];
    }

    public partial class PdfDocument : IDisposable
    {
        public PdfPages Pages { get; private set; }

        public static PdfDocument Load(string path, PdfLoadOptions options)
        {
            var pages = new List<PdfPage>();
            var form = new Forms.PdfForm();
            using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                foreach (var p in doc.Pages)
                {
                    var media = Box(p.MediaBox);
                    double unit = p.Elements.GetReal("/UserUnit");
                    pages.Add(new PdfPage
                    {
                        MediaBox = media,
                        CropBox = p.Elements.ContainsKey("/CropBox") ? Box(p.CropBox) : media,
                        Rotate = p.Rotate,
                        UserUnit = unit > 0 ? unit : 1,
                    });
                }
                form.Read(doc);
            }
            return new PdfDocument { Pages = new PdfPages(pages), Form = form };
        }

        static PdfRectangle Box(PdfSharp.Pdf.PdfRectangle r)
        {
            return new PdfRectangle { Left = r.X1, Bottom = r.Y1, Right = r.X2, Top = r.Y2 };
        }

        /// <summary>
        /// Bílý obrázek PNG o viditelné velikosti stránky (výřez, otočení) v daném DPI.
        /// </summary>
        public void Save(Stream stream, ImageSaveOptions options)
        {
            var page = Pages[options.PageNumber];
            double w = page.CropBox.Right - page.CropBox.Left, h = page.CropBox.Top - page.CropBox.Bottom;
            if (page.Rotate == 90 || page.Rotate == 270)
                (w, h) = (h, w);
            int width = Math.Max(1, (int)Math.Ceiling(w * page.UserUnit * options.DpiX / 72));
            int height = Math.Max(1, (int)Math.Ceiling(h * page.UserUnit * options.DpiY / 72));

            // PNG: šedotónový 8bit, každý řádek = filtr 0 + bílé body
            var ihdr = new byte[13];
            WriteInt(ihdr, 0, width);
            WriteInt(ihdr, 4, height);
            ihdr[8] = 8;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[width + 1];
                Array.Fill(row, (byte)255, 1, width);
                for (int i = 0; i < height; i++)
                    z.Write(row);
            }
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            WriteChunk(stream, "IHDR", ihdr);
            WriteChunk(stream, "IDAT", raw.ToArray());
            WriteChunk(stream, "IEND", Array.Empty<byte>());
        }

        /// <summary>
        /// Uvolnění stránek z paměti; stand-in drží jen rozměry stránek.
        /// </summary>
        public void Unload()
        {
        }

        public void Dispose()
        {
        }

        static void WriteInt(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
                chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(chunk, chunk.Length - 4, (int)~crc);
            stream.Write(chunk);
        }
    }
}
