// Stand-in for GemBox.Document (not available here): sections, paragraphs and tables that the validation report
// builds, and saving the document into a stream as PDF. Without a layout engine each block comes out as text lines
// (a table row as one line of its cells joined by " | "; borders and widths are kept, not drawn), each section on a
// new page, written by iTextSharp.LGPLv2.Core in standard Helvetica (CP1250 for Czech letters).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iText = iTextSharp.text;
using iTextSharp.text.pdf;

namespace GemBox.Document
{
    public partial class DocumentModel
    {
        public List<Section> Sections { get; } = new List<Section>();

        public void Save(Stream stream, PdfSaveOptions options)
        {
            // stránky: načtené odstavce, pak každý oddíl na nové stránce
            var pages = new List<List<string>>();
            if (_paragraphs.Count > 0 || Sections.Count == 0)
                pages.Add(_paragraphs);
            pages.AddRange(Sections.Select(x => x.Blocks.SelectMany(b => b.Lines()).ToList()));

            var font = new iText.Font(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1250, BaseFont.NOT_EMBEDDED), 11);
            var doc = new iText.Document(iText.PageSize.A4);
            PdfWriter.GetInstance(doc, stream).CloseStream = false;
            doc.Open();
            foreach (var lines in pages)
            {
                doc.NewPage();
                foreach (var line in lines.DefaultIfEmpty(""))
                    doc.Add(new iText.Paragraph(line.Length == 0 ? " " : line, font));
            }
            doc.Close();
        }
    }

    public abstract class Block
    {
        internal abstract IEnumerable<string> Lines();
    }

    public class Section
    {
        public List<Block> Blocks { get; } = new List<Block>();

        public Section(DocumentModel document)
        {
        }
    }

    public class Paragraph : Block
    {
        readonly string _text;

        public Paragraph(DocumentModel document, string text)
        {
            _text = text ?? "";
        }

        internal override IEnumerable<string> Lines()
        {
            return _text.Split('\n');
        }
    }

    public struct Color
    {
        public static readonly Color Black = new Color(0, 0, 0);

        readonly byte _r, _g, _b;

        public Color(byte r, byte g, byte b)
        {
            _r = r;
            _g = g;
            _b = b;
        }
    }

    public enum MultipleBorderTypes
    {
        All
    }

    public enum BorderStyle
    {
        None,
        Single
    }
}
