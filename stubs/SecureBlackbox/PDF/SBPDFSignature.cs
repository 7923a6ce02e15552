// Stand-in for SecureBlackbox (not available here): old-API PDF signature field (SBPDF.TElPDFSignature) - reading
// (byte range, /Contents, /SubFilter) and writing an appended signature or document time-stamp, via iTextSharp.LGPLv2.Core.
using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using SBPAdES;
using SBPDFSecurity;

namespace SBPDF
{
    public class TElPDFSignature
    {
        private const int CONST_ContentsSize = 32768;
        internal readonly string FieldName;
        internal bool IsNew { get { return FieldName == null; } }

        public TElPDFSecurityHandler Handler { get; set; }
        public DateTime SigningTime { get; set; } = DateTime.UtcNow;
        public string AuthorName { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        public bool Invisible { get; set; } = true;
        /// <summary>Certifikační podpis zakazující další změny (mimo podpisy a data pro ověření).</summary>
        public bool Certification { get; set; }
        public TElPDFSignatureWidgetProps WidgetProps { get; } = new TElPDFSignatureWidgetProps();

        /// <summary>Časové razítko dokumentu (/Type /DocTimeStamp, /SubFilter /ETSI.RFC3161).</summary>
        public bool IsDocumentTimestamp { get; private set; }
        /// <summary>/SubFilter čteného podpisu (ETSI.CAdES.detached, adbe.pkcs7.detached, ...).</summary>
        internal string SubFilter { get; private set; }
        /// <summary>Obdélník viditelného podpisu (prázdný u neviditelného) a index stránky.</summary>
        public double[] WidgetRect { get; private set; }
        public int WidgetPage { get; private set; }
        /// <summary>Pokrývá podpis celý soubor (není za ním další změna)?</summary>
        public bool CoversWholeDocument { get; private set; }

        internal TElPDFSignature(TElPDFDocument document, string fieldName)
        {
            FieldName = fieldName;
            if (fieldName == null)
                return;
            AcroFields fields = document.Reader.AcroFields;
            PdfDictionary dict = fields.GetSignatureDictionary(fieldName);
            IsDocumentTimestamp = new PdfName("ETSI.RFC3161").Equals(dict.GetAsName(PdfName.Subfilter));
            SubFilter = PdfName.DecodeName(dict.GetAsName(PdfName.Subfilter)?.ToString() ?? "");
            CoversWholeDocument = fields.SignatureCoversWholeDocument(fieldName);
            PdfString m = dict.GetAsString(PdfName.M);
            if (m != null)
                SigningTime = PdfDate.Decode(m.ToString()).ToUniversalTime();
            Reason = dict.GetAsString(PdfName.Reason)?.ToUnicodeString();
            Location = dict.GetAsString(PdfName.Location)?.ToUnicodeString();
            AcroFields.Item item = fields.GetFieldItem(fieldName);
            PdfArray rect = item.GetWidget(0).GetAsArray(PdfName.Rect);
            Rectangle r = rect == null ? null : PdfReader.GetNormalizedRectangle(rect);
            WidgetRect = r == null ? new double[0] : new double[] { r.Left, r.Bottom, r.Right, r.Top };
            WidgetPage = item.GetPage(0) - 1;

            int[] range = dict.GetAsArray(PdfName.Byterange).ArrayList.Select(x => ((PdfNumber)x).IntValue).ToArray();
            var signed = new MemoryStream();
            for (int i = 0; i + 1 < range.Length; i += 2)
                signed.Write(document.Data, range[i], range[i + 1]);
            Handler = new TElPDFAdvancedPublicKeySecurityHandler();
            ((TElPDFAdvancedPublicKeySecurityHandler)Handler).Load(dict.GetAsString(PdfName.Contents).GetOriginalBytes(), signed.ToArray(), IsDocumentTimestamp, document);
        }

        /// <summary>Ověří podpis (kryptograficky) a podle nastavení handleru i řetězce certifikátů.</summary>
        public bool Validate()
        {
            return ((TElPDFAdvancedPublicKeySecurityHandler)Handler).ValidateSignature();
        }

        /// <summary>Připojí podpis k dokumentu jako přírůstkovou aktualizaci.</summary>
        internal byte[] Apply(byte[] data)
        {
            var handler = (TElPDFAdvancedPublicKeySecurityHandler)Handler;
            bool docTimestamp = handler.PAdESSignatureType == TSBPAdESSignatureType.pastDocumentTimestamp;
            var reader = new PdfReader(data);
            var ms = new MemoryStream();
            PdfStamper stamper = PdfStamper.CreateSignature(reader, ms, '\0', null, true);
            PdfSignatureAppearance app = stamper.SignatureAppearance;
            app.SignDate = SigningTime.ToLocalTime();
            if (Certification && reader.AcroFields.GetSignatureNames().Count == 0)
                app.CertificationLevel = PdfSignatureAppearance.CERTIFIED_FORM_FILLING_AND_ANNOTATIONS;
            if (!Invisible)
            {
                int page = WidgetProps.Get_FirstPage();
                var p = WidgetProps;
                int rotation = reader.GetPageRotation(page + 1);
                Rectangle size = reader.GetPageSize(page + 1);
                float x1 = (float)p.OffsetXReal, y1 = (float)p.OffsetYReal, x2 = (float)(p.OffsetXReal + p.WidthReal), y2 = (float)(p.OffsetYReal + p.HeightReal);
                // iText chce obdélník na zobrazené (otočené) stránce; /Rect i vzhled pak sám otočí se stránkou
                Rectangle shown = rotation switch
                {
                    90 => new Rectangle(y1, size.Right - x2, y2, size.Right - x1),
                    180 => new Rectangle(size.Right - x2, size.Top - y2, size.Right - x1, size.Top - y1),
                    270 => new Rectangle(size.Top - y2, x1, size.Top - y1, x2),
                    _ => new Rectangle(x1, y1, x2, y2),
                };
                app.SetVisibleSignature(shown, page + 1, null);
                p.Draw(app.GetLayer(2), shown.Width, shown.Height, p.AutoRotate ? 0 : p.Rotate - rotation);
            }
            var dict = new PdfDictionary(docTimestamp ? new PdfName("DocTimeStamp") : PdfName.Sig);
            dict.Put(PdfName.Filter, PdfName.AdobePpklite);
            dict.Put(PdfName.Subfilter, new PdfName(docTimestamp ? "ETSI.RFC3161" : "ETSI.CAdES.detached"));
            if (!docTimestamp)
            {
                dict.Put(PdfName.M, new PdfDate(app.SignDate));
                if (!string.IsNullOrEmpty(AuthorName))
                    dict.Put(PdfName.Name, new PdfString(AuthorName, PdfObject.TEXT_UNICODE));
                if (!string.IsNullOrEmpty(Reason))
                    dict.Put(PdfName.Reason, new PdfString(Reason, PdfObject.TEXT_UNICODE));
                if (!string.IsNullOrEmpty(Location))
                    dict.Put(PdfName.Location, new PdfString(Location, PdfObject.TEXT_UNICODE));
            }
            app.CryptoDictionary = dict;
            var exclusion = new System.util.NullValueDictionary<PdfName, int>();
            exclusion[PdfName.Contents] = CONST_ContentsSize * 2 + 2;
            app.PreClose(exclusion);

            var range = new MemoryStream();
            using (Stream rs = app.RangeStream)
            {
                // RangeStream (iTextSharp) vrací na konci -1, ne 0 - proto ne Stream.CopyTo
                var buffer = new byte[8192];
                int n;
                while ((n = rs.Read(buffer, 0, buffer.Length)) > 0)
                    range.Write(buffer, 0, n);
            }
            byte[] contents = handler.CreateContents(range.ToArray(), docTimestamp);
            if (contents.Length > CONST_ContentsSize)
                throw new EElPDFSignatureError(0x1A001, "Signature too large for the reserved space.");
            var padded = new byte[CONST_ContentsSize];
            Array.Copy(contents, padded, contents.Length);
            var update = new PdfDictionary();
            update.Put(PdfName.Contents, new PdfString(padded).SetHexWriting(true));
            app.Close(update);
            return ms.ToArray();
        }
    }
}
