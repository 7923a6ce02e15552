// Stand-in for GemBox.Document (not available here): Word -> PDF without a layout engine. Load reads the paragraphs
// of a .docx (WordprocessingML in the zip); Save writes them as plain text paragraphs into a PDF (iTextSharp.LGPLv2.Core,
// standard Helvetica in CP1250 for Czech letters). .doc is refused (.rtf: DocumentModelXps.cs); the PDF/A level is not applied.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace GemBox.Document
{
    public class PdfSaveOptions
    {
        public PdfConformanceLevel ConformanceLevel { get; set; }
    }

    public partial class DocumentModel
    {
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        readonly List<string> _paragraphs = new List<string>();

        public static DocumentModel Load(string path)
        {
            if (string.Equals(Path.GetExtension(path), ".rtf", StringComparison.OrdinalIgnoreCase))
                return LoadRtf(path);
            var model = new DocumentModel();
            // Non-zip files or a missing word/document.xml end as NotSupportedException.
            // GemBox.Document itself also loads .doc.
            try
            {
                using (var zip = ZipFile.OpenRead(path))
                using (var xml = zip.GetEntry("word/document.xml").Open())
                {
                    foreach (var p in XDocument.Load(xml).Descendants(W + "p"))
                        model._paragraphs.Add(string.Concat(p.Descendants(W + "t").Select(t => t.Value)));
                }
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is NullReferenceException)
            {
                throw new NotSupportedException("Only .docx documents can be read here.", ex);
            }
            return model;
        }

        public void Save(string path, PdfSaveOptions options)
        {
            using (var fs = new FileStream(path, FileMode.Create))
                Save(fs, options);
        }
    }
}
