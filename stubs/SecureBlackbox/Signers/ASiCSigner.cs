// Stand-in for SecureBlackbox (not available here): new-API ASiCSigner - ASiC-E containers (ZipArchive: "mimetype" first
// and stored, data files, META-INF/signaturesN.xml (XAdES) or META-INF/signatureN.p7s + ASiCManifestN.xml (CAdES),
// META-INF/manifest.xml); the signatures are made by XAdESSigner / CAdESSigner.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace nsoftware.SecureBlackbox
{
    public class ASiCSigner : SignerBase<ASiCSignerNotificationEventArgs>
    {
        private const string NsAsic = "http://uri.etsi.org/02918/v1.2.1#";

        public class NewSignatureProps
        {
            public AdESSignatureLevels Level { get; set; } = AdESSignatureLevels.aslBaselineB;
            public string HashAlgorithm { get; set; } = "SHA256";
            public ASiCSignatureTypes SignatureType { get; set; } = ASiCSignatureTypes.sttCAdES;
            public string ClaimedSigningTime { get; set; }
        }

        /// <summary>Obsah kontejneru (jméno položky -> data), pořadí zachováno.</summary>
        private List<KeyValuePair<string, byte[]>> _entries;

        public NewSignatureProps NewSignature { get; } = new NewSignatureProps();
        /// <summary>Cesty k podepisovaným souborům oddělené "\r\n".</summary>
        public string SourceFiles { get; set; }
        public bool Extended { get; set; }
        /// <summary>
        /// RevocationCheck is never read in this stub, while SecureBlackbox uses it to choose how
        /// revocation is checked when signing.
        /// </summary>
        public ASiCSignerRevocationChecks RevocationCheck { get; set; }

        public event EventHandler<ASiCSignerErrorEventArgs> OnError;

        public ASiCSigner() : base((id, param) => new ASiCSignerNotificationEventArgs(id, param))
        {
        }

        /// <summary>Načte existující kontejner ze vstupu pro přidání podpisu.</summary>
        public void Open()
        {
            Open(ReadInput());
        }

        private void Open(byte[] container)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(container), ZipArchiveMode.Read))
                {
                    _entries = zip.Entries.Where(e => e.FullName != "mimetype" && !e.FullName.EndsWith("/"))
                        .Select(e => new KeyValuePair<string, byte[]>(e.FullName, ReadInput(e.Open()))).ToList();
                }
            }
            catch (InvalidDataException ex)
            {
                throw Error("Invalid ASiC container: " + ex.Message, ex);
            }
        }

        public void Close(bool saveChanges)
        {
            if (saveChanges && _entries != null)
            {
                Save();
            }
            _entries = null;
        }

        public void Sign()
        {
            bool opened = _entries != null;
            byte[] input = !opened && string.IsNullOrEmpty(SourceFiles) ? ReadInput() : null;
            if (input != null && IsContainer(input))
            {
                // vstupem je kontejner ASiC-E: přidá se do něj další podpis
                Open(input);
            }
            else if (!opened)
            {
                _entries = input != null
                    ? new List<KeyValuePair<string, byte[]>> { new KeyValuePair<string, byte[]>(Path.GetFileName((InputStream as FileStream)?.Name ?? "data.bin"), input) }
                    : SourceFiles.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(f => new KeyValuePair<string, byte[]>(Path.GetFileName(f), File.ReadAllBytes(f))).ToList();
            }
            List<KeyValuePair<string, byte[]>> data = _entries.Where(e => !e.Key.StartsWith("META-INF/")).ToList();
            var mimeTypes = new Dictionary<string, string>();
            foreach (KeyValuePair<string, byte[]> file in data)
            {
                Config("RefMimeType=");
                Notify("AddReference", file.Key);
                mimeTypes[file.Key] = GetConfig("RefMimeType", "application/octet-stream");
            }

            if (NewSignature.SignatureType == ASiCSignatureTypes.sttXAdES)
            {
                SignXAdES(data);
            }
            else
            {
                SignCAdES(data, mimeTypes);
            }
            _entries.RemoveAll(e => e.Key == "META-INF/manifest.xml");
            _entries.Add(new KeyValuePair<string, byte[]>("META-INF/manifest.xml", Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\">"
                + "<manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.etsi.asic-e+zip\"/>"
                + string.Concat(data.Select(f => $"<manifest:file-entry manifest:full-path=\"{System.Security.SecurityElement.Escape(f.Key)}\" manifest:media-type=\"{mimeTypes[f.Key]}\"/>"))
                + "</manifest:manifest>")));
            if (!opened)
            {
                Save();
                _entries = null;
            }
        }

        /// <summary>Zip, jehož první položka je "mimetype" s typem ASiC-E.</summary>
        private bool IsContainer(byte[] data)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry first = zip.Entries.FirstOrDefault();
                    return first?.FullName == "mimetype" && Encoding.ASCII.GetString(ReadInput(first.Open())) == "application/vnd.etsi.asic-e+zip";
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>XAdES s odkazy na soubory kontejneru do META-INF/signaturesN.xml.</summary>
        private void SignXAdES(List<KeyValuePair<string, byte[]>> data)
        {
            var signer = new XAdESSigner();
            Delegate(signer);
            // Only the hash algorithm reaches the XAdES signer here, so Level and
            // ClaimedSigningTime are dropped for XAdES; SecureBlackbox applies them to XAdES
            // signatures as well.
            signer.NewSignature.HashAlgorithm = NewSignature.HashAlgorithm;
            foreach (KeyValuePair<string, byte[]> file in data)
            {
                Config("XmlRefID=");
                Notify("AddXMLReference", file.Key);
                signer.DetachedData[file.Key] = file.Value;
                signer.References.Add(new XMLReference { URI = file.Key, ID = GetConfig("XmlRefID") });
            }
            for (int i = 0; GetConfig($"DataObjectFormatObjectReference[{i}]") != null; i++)
            {
                foreach (string key in new[] { "ObjectReference", "MimeType", "Description", "ObjectIdentifier" })
                    signer.Config($"DataObjectFormat{key}[{i}]={GetConfig($"DataObjectFormat{key}[{i}]")}");
            }

            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.AppendChild(doc.CreateElement("asic", "XAdESSignatures", NsAsic));
            try
            {
                doc.DocumentElement.AppendChild(signer.CreateSignature(doc, XMLSignatureTypes.xmlSignatureDetached, null));
            }
            catch (SecureBlackboxException ex)
            {
                OnError?.Invoke(this, new ASiCSignerErrorEventArgs(ex.Code, ex.Message));
                throw;
            }
            var ms = new MemoryStream();
            doc.Save(ms);
            _entries.Add(new KeyValuePair<string, byte[]>(FreeName("META-INF/signatures{0}.xml"), ms.ToArray()));
        }

        /// <summary>ASiCManifestN.xml (otisky souborů) podepsaný odděleným CAdES do META-INF/signatureN.p7s.</summary>
        private void SignCAdES(List<KeyValuePair<string, byte[]>> data, Dictionary<string, string> mimeTypes)
        {
            string sigName = FreeName("META-INF/signature{0}.p7s");
            string manifestName = sigName.Replace("signature", "ASiCManifest").Replace(".p7s", ".xml");
            HashAlgorithmName hash = HashName(NewSignature.HashAlgorithm);
            string digestUrl = XmlDigestUrl(hash);
            byte[] manifest = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><asic:ASiCManifest xmlns:asic=\"{NsAsic}\" xmlns:ds=\"{SignedXml.XmlDsigNamespaceUrl}\">"
                + $"<asic:SigReference URI=\"{sigName}\" MimeType=\"application/pkcs7-signature\"/>"
                + string.Concat(data.Select(f => $"<asic:DataObjectReference URI=\"{System.Security.SecurityElement.Escape(f.Key)}\" MimeType=\"{mimeTypes[f.Key]}\">"
                    + $"<ds:DigestMethod Algorithm=\"{digestUrl}\"/><ds:DigestValue>{Convert.ToBase64String(CryptographicOperations.HashData(hash, f.Value))}</ds:DigestValue></asic:DataObjectReference>"))
                + "</asic:ASiCManifest>");

            var signer = new CAdESSigner { Detached = true, InputStream = new MemoryStream(manifest), OutputStream = new MemoryStream() };
            Delegate(signer);
            signer.NewSignature.HashAlgorithm = NewSignature.HashAlgorithm;
            signer.NewSignature.ClaimedSigningTime = NewSignature.ClaimedSigningTime;
            signer.NewSignature.Level = NewSignature.Level;
            try
            {
                signer.Sign();
            }
            catch (SecureBlackboxException ex)
            {
                OnError?.Invoke(this, new ASiCSignerErrorEventArgs(ex.Code, ex.Message));
                throw;
            }
            _entries.Add(new KeyValuePair<string, byte[]>(manifestName, manifest));
            _entries.Add(new KeyValuePair<string, byte[]>(sigName, ((MemoryStream)signer.OutputStream).ToArray()));
        }

        private string FreeName(string pattern)
        {
            int i = 0;
            while (_entries.Any(e => e.Key == string.Format(pattern, i)))
                i++;
            return string.Format(pattern, i);
        }

        private void Save()
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                using (var s = zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open())
                    s.Write(Encoding.ASCII.GetBytes("application/vnd.etsi.asic-e+zip"));
                foreach (KeyValuePair<string, byte[]> e in _entries)
                {
                    using (var s = zip.CreateEntry(e.Key).Open())
                        s.Write(e.Value);
                }
            }
            WriteOutput(ms.ToArray());
        }

        private SecureBlackboxException Error(string message, Exception inner)
        {
            OnError?.Invoke(this, new ASiCSignerErrorEventArgs(SecureBlackboxException.ErrorASiC, message));
            return new SecureBlackboxException(SecureBlackboxException.ErrorASiC, message, inner);
        }
    }
}
