// Stand-in for GemBox.Pdf (not available here): a new document with pages, their boxes and simple drawing (paths,
// formatted text), saved by PDFsharp (the drawing replayed with XGraphics; text in the Segoe WP font that PDFsharp
// carries, since no system fonts are asked for), and the form field names of a loaded PDF.
using System;
using System.Collections.Generic;
using GemBox.Pdf.Content;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.WPFonts;

namespace GemBox.Pdf
{
    public enum PdfVersion
    {
        Version1_7 = 17
    }

    public class PdfSaveOptions
    {
        public PdfVersion Version { get; set; } = PdfVersion.Version1_7;
    }

    public struct PdfPoint
    {
        public double X;
        public double Y;

        public PdfPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public partial class PdfPage
    {
        PdfContent _content;

        public PdfContent Content => _content ??= new PdfContent();

        public void SetMediaBox(double width, double height)
        {
            MediaBox = new PdfRectangle { Right = width, Top = height };
            CropBox = MediaBox;
        }

        public void SetCropBox(double left, double bottom, double right, double top)
        {
            CropBox = new PdfRectangle { Left = left, Bottom = bottom, Right = right, Top = top };
        }
    }

    public partial class PdfPages
    {
        /// <summary>
        /// Nová stránka A4 na konci dokumentu.
        /// </summary>
        public PdfPage Add()
        {
            var page = new PdfPage { UserUnit = 1 };
            page.SetMediaBox(595, 842);
            _pages.Add(page);
            return page;
        }
    }

    public partial class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPages(Array.Empty<PdfPage>());
            Form = new Forms.PdfForm();
        }

        public Forms.PdfForm Form { get; private set; }

        public static PdfDocument Load(string path)
        {
            return Load(path, new PdfLoadOptions());
        }

        public void Save(string path, PdfSaveOptions options)
        {
            GlobalFontSettings.FontResolver ??= new WPFontResolver();
            using (var doc = new PdfSharp.Pdf.PdfDocument())
            {
                doc.Version = (int)options.Version;
                for (int i = 0; i < Pages.Count; i++)
                {
                    PdfPage page = Pages[i];
                    var p = doc.AddPage();
                    p.MediaBox = Rect(page.MediaBox);
                    p.CropBox = Rect(page.CropBox);
                    p.Rotate = page.Rotate;
                    if (page.Content.Elements.Count > 0 || page.Content.Texts.Count > 0)
                    {
                        using (var g = XGraphics.FromPdfPage(p))
                            page.Content.Draw(g, page.MediaBox.Top);
                    }
                }
                doc.Save(path);
            }
        }

        static PdfSharp.Pdf.PdfRectangle Rect(PdfRectangle r)
        {
            return new PdfSharp.Pdf.PdfRectangle(new XPoint(r.Left, r.Bottom), new XPoint(r.Right, r.Top));
        }

        /// <summary>
        /// Každé písmo (i tučné, kurzíva) je Segoe WP z balíčku PDFsharp.
        /// </summary>
        class WPFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
            {
                // Any family name gives Segoe WP, and italic is only simulated by PDFsharp.
                // GemBox.Pdf itself draws with the requested font.
                return new FontResolverInfo(bold ? "SegoeWP-Bold" : "SegoeWP", false, italic);
            }

            public byte[] GetFont(string faceName)
            {
                return faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
            }
        }
    }
}

namespace GemBox.Pdf.Forms
{
    public class PdfField
    {
        public string Name { get; internal set; }
    }

    public class PdfForm
    {
        public List<PdfField> Fields { get; } = new List<PdfField>();

        /// <summary>
        /// Koncová pole formuláře (s celým jménem) z dokumentu načteného PDFsharpem.
        /// </summary>
        internal void Read(PdfSharp.Pdf.PdfDocument doc)
        {
            if (doc.Internals.Catalog.Elements.ContainsKey("/AcroForm"))
                Add(doc.AcroForm.Fields, "");
        }

        /// <summary>
        /// Děti bez jména jsou jen widgety koncového pole.
        /// </summary>
        void Add(PdfAcroField.PdfAcroFieldCollection fields, string prefix)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                if (field.HasKids && !string.IsNullOrEmpty(field.Fields[0].Name))
                    Add(field.Fields, prefix + field.Name + ".");
                else
                    Fields.Add(new PdfField { Name = prefix + field.Name });
            }
        }
    }
}
