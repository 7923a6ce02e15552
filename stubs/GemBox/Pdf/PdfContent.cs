// Stand-in for GemBox.Pdf (not available here): page content that GenerateTestPDF draws (a stroked rectangle path,
// formatted text runs in lines). It is kept as a list and replayed onto a PDFsharp XGraphics when the document is saved.
using System;
using System.Collections.Generic;
using System.Linq;
using GemBox.Pdf.Content.Colors;
using PdfSharp.Drawing;

namespace GemBox.Pdf.Content
{
    public class PdfContent
    {
        public PdfContentElements Elements { get; } = new PdfContentElements();

        internal List<(PdfFormattedText Text, PdfPoint Origin)> Texts { get; } = new List<(PdfFormattedText, PdfPoint)>();

        /// <summary>
        /// Text od bodu (levý dolní roh bloku textu).
        /// </summary>
        public void DrawText(PdfFormattedText text, PdfPoint origin)
        {
            Texts.Add((text.Copy(), origin));
        }

        /// <summary>
        /// Souřadnice PDF (y nahoru) -> XGraphics (y dolů od horního okraje stránky).
        /// </summary>
        internal void Draw(XGraphics g, double pageTop)
        {
            foreach (var path in Elements.Paths.Where(x => x.Format.Stroke.IsApplied))
            {
                var pen = new XPen(path.Format.Stroke.Color.ToXColor(), path.Format.Stroke.Width);
                foreach (var r in path.Rectangles)
                    g.DrawRectangle(pen, r.X, pageTop - r.Y - r.H, r.W, r.H);
            }
            foreach (var (text, origin) in Texts)
            {
                double top = origin.Y + text.Height;
                foreach (var line in text.Lines)
                {
                    top -= PdfFormattedText.LineHeight(line);
                    double x = origin.X;
                    foreach (var run in line)
                    {
                        var font = new XFont(run.Family, run.Size, run.Style == PdfFontStyle.Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular);
                        g.DrawString(run.Text, font, new XSolidBrush(run.Color.ToXColor()), x, pageTop - top - run.Size * 0.2);
                        x += g.MeasureString(run.Text, font).Width;
                    }
                }
            }
        }
    }

    public class PdfContentElements
    {
        internal List<PdfPathContent> Paths { get; } = new List<PdfPathContent>();

        public int Count => Paths.Count;

        public PdfPathContent AddPath()
        {
            var path = new PdfPathContent();
            Paths.Add(path);
            return path;
        }
    }

    public class PdfPathContent
    {
        internal List<(double X, double Y, double W, double H)> Rectangles { get; } = new List<(double, double, double, double)>();

        public PdfContentFormat Format { get; } = new PdfContentFormat();

        public void AddRectangle(double x, double y, double width, double height)
        {
            Rectangles.Add((x, y, width, height));
        }
    }

    public class PdfContentFormat
    {
        public PdfStrokeFormat Stroke { get; } = new PdfStrokeFormat();
    }

    public class PdfStrokeFormat
    {
        public bool IsApplied { get; set; }
        public PdfColor Color { get; set; } = PdfColor.FromRgb(0, 0, 0);
        public double Width { get; set; } = 1;
    }

    public class PdfFontFamily
    {
        internal string Name { get; }

        public PdfFontFamily(string name)
        {
            Name = name;
        }
    }

    public enum PdfFontStyle
    {
        Normal,
        Italic
    }

    /// <summary>
    /// Text z běhů (písmo, velikost, styl, barva) v řádcích; Append pokračuje v řádku, AppendLine ho ukončí.
    /// </summary>
    public class PdfFormattedText : IDisposable
    {
        internal record Run(string Text, string Family, double Size, PdfFontStyle Style, PdfColor Color);

        internal List<List<Run>> Lines { get; private set; } = new List<List<Run>> { new List<Run>() };

        public PdfFontFamily FontFamily { get; set; } = new PdfFontFamily("Arial");
        public double FontSize { get; set; } = 11;
        public PdfFontStyle FontStyle { get; set; }
        public PdfColor Color { get; set; } = PdfColor.FromRgb(0, 0, 0);

        public double Height => Lines.Sum(LineHeight);

        public PdfFormattedText Append(string text)
        {
            Lines[Lines.Count - 1].Add(new Run(text, FontFamily.Name, FontSize, FontStyle, Color));
            return this;
        }

        public PdfFormattedText AppendLine(string text)
        {
            Append(text);
            Lines.Add(new List<Run>());
            return this;
        }

        internal static double LineHeight(List<Run> line)
        {
            return line.Count == 0 ? 0 : line.Max(x => x.Size) * 1.2;
        }

        internal PdfFormattedText Copy()
        {
            return new PdfFormattedText { Lines = Lines.Select(x => x.ToList()).ToList() };
        }

        public void Dispose()
        {
        }
    }
}

namespace GemBox.Pdf.Content.Colors
{
    public enum PdfColorSpace
    {
        DeviceRGB
    }

    /// <summary>
    /// Barva RGB, složky 0..1 (větší hodnoty se oříznou na 1).
    /// </summary>
    public struct PdfColor
    {
        readonly double _r, _g, _b;

        public PdfColor(PdfColorSpace colorSpace, double r, double g, double b)
        {
            _r = Math.Clamp(r, 0, 1);
            _g = Math.Clamp(g, 0, 1);
            _b = Math.Clamp(b, 0, 1);
        }

        public static PdfColor FromRgb(double r, double g, double b)
        {
            return new PdfColor(PdfColorSpace.DeviceRGB, r, g, b);
        }

        internal XColor ToXColor()
        {
            return XColor.FromArgb((int)(_r * 255), (int)(_g * 255), (int)(_b * 255));
        }
    }
}
