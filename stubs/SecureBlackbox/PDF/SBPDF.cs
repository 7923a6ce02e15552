// Stand-in for SecureBlackbox (not available here): old-API PDF document (SBPDF) - open, pages and boxes, signature
// fields, incremental (append mode) signatures with a visible widget and the DSS dictionary, handing on to iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using iTextSharp.text.pdf;
using SBBaseClasses;

namespace SBPDF
{
    public delegate void TSBPDFCreateTemporaryStreamEvent(object Sender, ref Stream Stream, ref bool FreeOnClose);

    public class TElPDFFile
    {
        public event TSBPDFCreateTemporaryStreamEvent OnCreateTemporaryStream;
    }

    /// <summary>Stránka: otočení, UserUnit a ořezová oblast (CropBox) v bodech.</summary>
    public class TElPDFPageInfo
    {
        public int Rotate { get; internal set; }
        public double UserUnit { get; internal set; } = 1;
        public double CropLLX { get; internal set; }
        public double CropLLY { get; internal set; }
        public double CropURX { get; internal set; }
        public double CropURY { get; internal set; }
    }

    public class EElPDFSignatureError : ESecureBlackboxError
    {
        public EElPDFSignatureError(int errorCode, string message, Exception inner = null) : base(errorCode, message, inner)
        {
        }
    }

    /// <summary>Data pro dlouhodobé ověření (PAdES-LT), která se při Close(true) připíší do slovníku /DSS.</summary>
    public class TElPDFDSS
    {
        public List<byte[]> Certificates { get; } = new List<byte[]>();
        public List<byte[]> OCSPResponses { get; } = new List<byte[]>();
        public List<byte[]> CRLs { get; } = new List<byte[]>();

        /// <summary>Počet všech položek (certifikáty, OCSP, CRL).</summary>
        internal int Count => Certificates.Count + OCSPResponses.Count + CRLs.Count;

        internal byte[] Apply(byte[] data)
        {
            var reader = new PdfReader(data);
            var ms = new MemoryStream();
            var stamper = new PdfStamper(reader, ms, '\0', true);
            PdfWriter writer = stamper.Writer;
            PdfDictionary catalog = reader.Catalog;
            var old = (PdfDictionary)PdfReader.GetPdfObject(catalog.Get(new PdfName("DSS")));
            var dss = new PdfDictionary();
            Put(dss, old, writer, "Certs", Certificates);
            Put(dss, old, writer, "OCSPs", OCSPResponses);
            Put(dss, old, writer, "CRLs", CRLs);
            catalog.Put(new PdfName("DSS"), writer.AddToBody(dss).IndirectReference);
            typeof(PdfStamperImp).GetMethod("MarkUsed", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PdfObject) }, null).Invoke(writer, new object[] { catalog });
            stamper.Close();
            return ms.ToArray();
        }

        private static void Put(PdfDictionary dss, PdfDictionary old, PdfWriter writer, string name, List<byte[]> items)
        {
            var array = new PdfArray();
            var oldArray = old == null ? null : (PdfArray)PdfReader.GetPdfObject(old.Get(new PdfName(name)));
            var known = new HashSet<string>();
            if (oldArray != null)
            {
                foreach (PdfObject o in oldArray.ArrayList)
                {
                    array.Add(o);
                    known.Add(Convert.ToBase64String(PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(o))));
                }
            }
            foreach (byte[] item in items.Where(x => known.Add(Convert.ToBase64String(x))))
            {
                var stream = new PdfStream(item);
                stream.FlateCompress();
                array.Add(writer.AddToBody(stream).IndirectReference);
            }
            if (array.Size > 0)
                dss.Put(new PdfName(name), array);
        }

        /// <summary>Obsah /DSS dokumentu (pro čtení).</summary>
        internal static TElPDFDSS Read(PdfReader reader)
        {
            var result = new TElPDFDSS();
            var dss = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(new PdfName("DSS")));
            if (dss == null)
                return result;
            void read(string name, List<byte[]> to)
            {
                var array = (PdfArray)PdfReader.GetPdfObject(dss.Get(new PdfName(name)));
                if (array != null)
                    to.AddRange(array.ArrayList.Select(o => PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(o))));
            }
            read("Certs", result.Certificates);
            read("OCSPs", result.OCSPResponses);
            read("CRLs", result.CRLs);
            return result;
        }
    }

    public class TElPDFDocument : IDisposable
    {
        private Stream _stream;
        internal byte[] Data;
        internal PdfReader Reader;
        private readonly List<TElPDFSignature> _signatures = new List<TElPDFSignature>();

        /// <summary>2 = nevyhazovat výjimku u částečně šifrovaných dokumentů (čtení je tu vždy takové).</summary>
        public int DecryptionMode { get; set; }
        public TElPDFFile PDFFile { get; } = new TElPDFFile();
        public event TSBPDFCreateTemporaryStreamEvent OnCreateTemporaryStream;

        /// <summary>Data pro ověření: na začátku obsah /DSS dokumentu, doplněná se uloží při Close(true) (před novými podpisy).</summary>
        public TElPDFDSS DSS { get; private set; }
        private int _dssCount;

        public void Open(Stream pdf)
        {
            _stream = pdf;
            var ms = new MemoryStream();
            pdf.Position = 0;
            pdf.CopyTo(ms);
            Data = ms.ToArray();
            Reader = new PdfReader(Data);
            DSS = TElPDFDSS.Read(Reader);
            _dssCount = DSS.Count;
            AcroFields fields = Reader.AcroFields;
            foreach (string name in fields.GetSignatureNames().OrderBy(fields.GetRevision))
                _signatures.Add(new TElPDFSignature(this, name));
        }

        public int SignatureCount { get { return _signatures.Count; } }
        public IReadOnlyList<TElPDFSignature> Signatures { get { return _signatures; } }
        public TElPDFSignature get_Signatures(int index) { return _signatures[index]; }

        public int PageCount { get { return Reader.NumberOfPages; } }

        public TElPDFPageInfo get_PageInfos(int pageIndex)
        {
            var crop = Reader.GetCropBox(pageIndex + 1);
            var userUnit = Reader.GetPageN(pageIndex + 1).GetAsNumber(new PdfName("UserUnit"));
            return new TElPDFPageInfo
            {
                Rotate = Reader.GetPageRotation(pageIndex + 1),
                UserUnit = userUnit == null ? 1 : userUnit.DoubleValue,
                CropLLX = crop.Left,
                CropLLY = crop.Bottom,
                CropURX = crop.Right,
                CropURY = crop.Top,
            };
        }

        /// <summary>Nový podpis (nebo časové razítko dokumentu) - vytvoří se při Close(true).</summary>
        public int AddSignature()
        {
            _signatures.Add(new TElPDFSignature(this, null));
            return _signatures.Count - 1;
        }

        public void Close(bool saveChanges)
        {
            if (!saveChanges)
                return;
            if (DSS.Count != _dssCount)
                Data = DSS.Apply(Data);
            foreach (TElPDFSignature sig in _signatures.Where(x => x.IsNew))
                Data = sig.Apply(Data);
            _stream.Position = 0;
            _stream.SetLength(0);
            _stream.Write(Data, 0, Data.Length);
            _stream.Flush();
        }

        public void Dispose()
        {
            Reader?.Close();
        }
    }
}
