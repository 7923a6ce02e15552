// Stand-in for GemBox.Document (not available here): what the change log window calls. LoadRtf reads the plain text of the
// RTF paragraphs (control words and font/colour tables dropped, \'xx by the document's code page, \uN as Unicode);
// Content.End.InsertRange joins documents; ConvertToXpsDocument lays the paragraphs out with WPF (FlowDocument) into an
// in-memory XPS package for a DocumentViewer (on its own STA thread, as the caller runs it in a task).
using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace GemBox.Document
{
    public class SaveOptions
    {
        public static XpsSaveOptions XpsDefault => new XpsSaveOptions();
    }

    public class XpsSaveOptions : SaveOptions
    {
    }

    public class ContentRange
    {
        internal readonly DocumentModel Document;
        internal ContentRange(DocumentModel document) { Document = document; }

        public ContentPosition End => new ContentPosition(Document);
    }

    public class ContentPosition
    {
        readonly DocumentModel _document;
        internal ContentPosition(DocumentModel document) { _document = document; }

        public void InsertRange(ContentRange range) => _document.AppendParagraphs(range.Document);
    }

    public partial class DocumentModel
    {
        static readonly string[] RtfSkippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer" };

        public ContentRange Content => new ContentRange(this);

        internal void AppendParagraphs(DocumentModel source) => _paragraphs.AddRange(source._paragraphs);

        static DocumentModel LoadRtf(string path)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string rtf = File.ReadAllText(path, Encoding.Latin1);
            var model = new DocumentModel();
            var text = new StringBuilder();
            Encoding codePage = Encoding.GetEncoding(1252);
            int depth = 0, skipFromDepth = int.MaxValue;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{') { depth++; continue; }
                if (c == '}') { if (depth-- <= skipFromDepth) skipFromDepth = int.MaxValue; continue; }
                if (c == '\r' || c == '\n') continue;
                if (c != '\\')
                {
                    if (depth < skipFromDepth) text.Append(c);
                    continue;
                }
                char next = i + 1 < rtf.Length ? rtf[i + 1] : ' ';
                if (next == '\\' || next == '{' || next == '}') { if (depth < skipFromDepth) text.Append(next); i++; continue; }
                if (next == '\'')
                {
                    byte b = Convert.ToByte(rtf.Substring(i + 2, 2), 16);
                    if (depth < skipFromDepth) text.Append(codePage.GetString(new[] { b }));
                    i += 3;
                    continue;
                }
                int start = i + 1, end = start;
                while (end < rtf.Length && char.IsAsciiLetter(rtf[end])) end++;
                string word = rtf.Substring(start, end - start);
                int numEnd = end;
                while (numEnd < rtf.Length && (char.IsAsciiDigit(rtf[numEnd]) || (numEnd == end && rtf[numEnd] == '-'))) numEnd++;
                string number = rtf.Substring(end, numEnd - end);
                i = numEnd < rtf.Length && rtf[numEnd] == ' ' ? numEnd : numEnd - 1;
                if (next == '*' || Array.IndexOf(RtfSkippedGroups, word) >= 0) skipFromDepth = Math.Min(skipFromDepth, depth);
                else if (word == "ansicpg") codePage = Encoding.GetEncoding(int.Parse(number));
                else if (depth >= skipFromDepth) continue;
                else if (word == "par" || word == "line") { model._paragraphs.Add(text.ToString()); text.Clear(); }
                else if (word == "tab") text.Append('\t');
                else if (word == "u") { text.Append((char)(short)int.Parse(number)); i++; }
            }
            if (text.ToString().Trim().Length > 0) model._paragraphs.Add(text.ToString());
            return model;
        }

        public XpsDocument ConvertToXpsDocument(SaveOptions options)
        {
            var package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            var uri = new Uri("pack://gembox-" + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(uri, package);
            var xps = new XpsDocument(package, CompressionOption.Normal, uri.AbsoluteUri);
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    var flow = new FlowDocument() { PagePadding = new System.Windows.Thickness(60), ColumnWidth = double.PositiveInfinity };
                    foreach (string p in _paragraphs)
                        flow.Blocks.Add(new System.Windows.Documents.Paragraph(new Run(p)));
                    XpsDocument.CreateXpsDocumentWriter(xps).Write(((IDocumentPaginatorSource)flow).DocumentPaginator);
                }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new InvalidOperationException("XPS conversion failed.", error);
            return xps;
        }
    }
}
