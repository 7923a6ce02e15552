// Stand-in for SecureBlackbox (not available here): new-API XAdESSigner and XMLReference - XAdES (enveloped, enveloping,
// detached) with QualifyingProperties (SigningTime, SigningCertificateV2, DataObjectFormat) and SignatureTimeStamp;
// handing on to System.Security.Cryptography.Xml.SignedXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace nsoftware.SecureBlackbox
{
    public class XMLReference : IDisposable
    {
        public string ID { get; set; }
        public string URI { get; set; }
        public string TargetXMLElement { get; set; }
        public bool UseEnvelopedSignatureTransform { get; set; }
        public bool UseXPathTransform { get; set; }
        public string XPathExpression { get; set; }
        public string XPathPrefixList { get; set; }

        public void Dispose()
        {
        }
    }

    public class XAdESSigner : SignerBase<XAdESSignerNotificationEventArgs>
    {
        internal const string NsDs = SignedXml.XmlDsigNamespaceUrl;
        internal const string NsXades = "http://uri.etsi.org/01903/v1.3.2#";

        public class NewSignatureProps
        {
            public XMLCanonicalizationMethods CanonicalizationMethod { get; set; } = XMLCanonicalizationMethods.xcmCanonical;
            public XAdESVersions XAdESVersion { get; set; }
            public AdESSignatureLevels Level { get; set; } = AdESSignatureLevels.xalBES;
            public XMLSignatureTypes SignatureType { get; set; } = XMLSignatureTypes.xmlSignatureEnveloped;
            public string XMLElement { get; set; }
            public string HashAlgorithm { get; set; } = "SHA256";
        }

        /// <summary>Podepisovač s dohledáním Id i uvnitř ds:Object (SignedProperties).</summary>
        private class XadesSignedXml : SignedXml
        {
            public XadesSignedXml(XmlDocument doc) : base(doc) { }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return base.GetIdElement(document, idValue) ?? Signature.ObjectList.OfType<DataObject>().SelectMany(o => o.Data.OfType<XmlElement>())
                    .Select(e => e.SelectSingleNode($"descendant-or-self::*[@Id='{idValue}']") as XmlElement).FirstOrDefault(e => e != null);
            }
        }

        private XmlDocument _opened;

        public NewSignatureProps NewSignature { get; } = new NewSignatureProps();
        public List<XMLReference> References { get; } = new List<XMLReference>();
        public XAdESSignerDataTypes DataType { get; set; }
        /// <summary>Data externích (detached) odkazů podle URI - pro ASiC.</summary>
        internal Dictionary<string, byte[]> DetachedData { get; } = new Dictionary<string, byte[]>();

        public XAdESSigner() : base((id, param) => new XAdESSignerNotificationEventArgs(id, param))
        {
        }

        /// <summary>Načte podepsaný XML dokument ze vstupu pro přidání dalšího podpisu.</summary>
        public void Open()
        {
            _opened = LoadXml(ReadInput());
        }

        public void Close(bool saveChanges)
        {
            if (saveChanges && _opened != null)
            {
                _opened.Save(OutputStream);
            }
            _opened = null;
        }

        public void Sign()
        {
            XMLSignatureTypes type = NewSignature.SignatureType;
            XmlDocument doc = _opened;
            if (doc == null && type != XMLSignatureTypes.xmlSignatureEnveloped)
            {
                doc = new XmlDocument { PreserveWhitespace = true };
            }
            byte[] input = null;
            if (doc == null || type == XMLSignatureTypes.xmlSignatureDetached && DetachedData.Count == 0 || type == XMLSignatureTypes.xmlSignatureEnveloping)
            {
                input = _opened != null && type == XMLSignatureTypes.xmlSignatureEnveloping ? System.Text.Encoding.UTF8.GetBytes(_opened.OuterXml) : ReadInput();
            }
            if (doc == null)
            {
                doc = LoadXml(input);
            }
            if (type == XMLSignatureTypes.xmlSignatureDetached && DetachedData.Count == 0)
            {
                DetachedData[GetConfig("DetachedResourceURI", "data")] = input;
            }

            XmlElement signature = CreateSignature(doc, type, input);
            if (type == XMLSignatureTypes.xmlSignatureEnveloped)
            {
                doc.DocumentElement.AppendChild(signature);
            }
            else
            {
                doc.RemoveAll();
                doc.AppendChild(signature);
            }
            if (_opened == null)
            {
                doc.Save(OutputStream);
            }
            else
            {
                _opened = doc;
            }
        }

        private static XmlDocument LoadXml(byte[] data)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.Load(new MemoryStream(data));
            }
            catch (XmlException ex)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorXML, "Invalid XML document: " + ex.Message, ex);
            }
            return doc;
        }

        /// <summary>Vytvoří ds:Signature (s XAdES QualifyingProperties) pro dokument doc; enveloping obsah je input.</summary>
        internal XmlElement CreateSignature(XmlDocument doc, XMLSignatureTypes type, byte[] input)
        {
            var cert = SigningX509();
            HashAlgorithmName hash = HashName(NewSignature.HashAlgorithm);
            string digestUrl = XmlDigestUrl(hash);
            string sigId = "Signature-" + Guid.NewGuid().ToString("N").Substring(0, 12);

            var signedXml = new XadesSignedXml(doc) { SigningKey = cert.GetRSAPrivateKey() };
            signedXml.Signature.Id = sigId;
            signedXml.SignedInfo.CanonicalizationMethod = CanonicalizationUrl(NewSignature.CanonicalizationMethod);
            signedXml.SignedInfo.SignatureMethod = hash == HashAlgorithmName.SHA1 ? SignedXml.XmlDsigRSASHA1Url : hash == HashAlgorithmName.SHA384
                ? SignedXml.XmlDsigRSASHA384Url : hash == HashAlgorithmName.SHA512 ? SignedXml.XmlDsigRSASHA512Url : SignedXml.XmlDsigRSASHA256Url;
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signedXml.KeyInfo = keyInfo;

            List<XMLReference> refs = References.ToList();
            if (type == XMLSignatureTypes.xmlSignatureEnveloping)
            {
                string objectId = GetConfig("EnvelopingObjectID", "Object-1");
                var content = new DataObject { Id = objectId };
                try
                {
                    content.Data = LoadXml(input).DocumentElement.SelectNodes(".");
                }
                catch (SecureBlackboxException)
                {
                    content.Encoding = "http://www.w3.org/2000/09/xmldsig#base64";
                    content.Data = ToNodes(Convert.ToBase64String(input));
                }
                signedXml.AddObject(content);
                if (refs.Count == 0)
                    refs.Add(new XMLReference { URI = "#" + objectId });
            }
            if (refs.Count == 0 && type == XMLSignatureTypes.xmlSignatureEnveloped)
                refs.Add(new XMLReference { URI = "", UseEnvelopedSignatureTransform = true });
            if (type == XMLSignatureTypes.xmlSignatureDetached)
                refs.AddRange(DetachedData.Keys.Where(k => !refs.Any(r => r.URI == k)).Select(k => new XMLReference { URI = k }));

            foreach (XMLReference r in refs)
            {
                Reference reference = DetachedData.TryGetValue(r.URI ?? "", out byte[] data) ? new Reference(new MemoryStream(data)) { Uri = r.URI } : new Reference(r.URI ?? "");
                reference.Id = string.IsNullOrEmpty(r.ID) ? null : r.ID;
                reference.DigestMethod = digestUrl;
                if (r.UseEnvelopedSignatureTransform)
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                if (r.UseXPathTransform)
                    reference.AddTransform(XPathTransform(r.XPathExpression, r.XPathPrefixList));
                signedXml.AddReference(reference);
            }

            signedXml.AddObject(new DataObject { Data = QualifyingProperties(cert, sigId).SelectNodes(".") });
            var spRef = new Reference("#" + sigId + "-SignedProperties") { Type = "http://uri.etsi.org/01903#SignedProperties", DigestMethod = digestUrl };
            spRef.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(spRef);

            try
            {
                signedXml.ComputeSignature();
            }
            catch (CryptographicException ex)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorXML, "XAdES signing failed: " + ex.Message, ex);
            }
            XmlElement signature = (XmlElement)doc.ImportNode(signedXml.GetXml(), true);
            if (!string.IsNullOrEmpty(TimestampServer))
            {
                AddSignatureTimestamp(signature);
            }
            return signature;
        }

        private static XmlNodeList ToNodes(string text)
        {
            var d = new XmlDocument();
            d.LoadXml("<x>" + text + "</x>");
            return d.DocumentElement.ChildNodes;
        }

        private static string CanonicalizationUrl(XMLCanonicalizationMethods m)
        {
            switch (m)
            {
                case XMLCanonicalizationMethods.xcmNone:
                case XMLCanonicalizationMethods.xcmCanonical: return SignedXml.XmlDsigC14NTransformUrl;
                case XMLCanonicalizationMethods.xcmCanonicalWithComments: return SignedXml.XmlDsigC14NWithCommentsTransformUrl;
                case XMLCanonicalizationMethods.xcmCanonicalExclusive: return SignedXml.XmlDsigExcC14NTransformUrl;
                case XMLCanonicalizationMethods.xcmCanonicalExclusiveWithComments: return SignedXml.XmlDsigExcC14NWithCommentsTransformUrl;
                default: throw new SecureBlackboxException(SecureBlackboxException.ErrorXML, "Canonicalization method not supported: " + m);
            }
        }

        private static XmlDsigXPathTransform XPathTransform(string expression, string prefixes)
        {
            var d = new XmlDocument();
            XmlElement xpath = d.CreateElement("XPath", NsDs);
            foreach (string prefix in (prefixes ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                xpath.SetAttribute("xmlns:" + prefix, prefix == "ds" ? NsDs : prefix);
            xpath.InnerText = expression;
            var t = new XmlDsigXPathTransform();
            t.LoadInnerXml(xpath.SelectNodes("."));
            return t;
        }

        /// <summary>xades:QualifyingProperties se SignedProperties (čas, certifikát, DataObjectFormat z Config).</summary>
        private XmlElement QualifyingProperties(X509Certificate2 cert, string sigId)
        {
            var d = new XmlDocument();
            Func<XmlNode, string, string, XmlElement> add = (parent, name, text) =>
            {
                XmlElement e = name.StartsWith("ds:") ? d.CreateElement("ds", name.Substring(3), NsDs) : d.CreateElement("xades", name, NsXades);
                if (text != null)
                    e.InnerText = text;
                parent.AppendChild(e);
                return e;
            };
            XmlElement qp = add(d, "QualifyingProperties", null);
            qp.SetAttribute("Target", "#" + sigId);
            XmlElement sp = add(qp, "SignedProperties", null);
            sp.SetAttribute("Id", sigId + "-SignedProperties");
            XmlElement ssp = add(sp, "SignedSignatureProperties", null);
            add(ssp, "SigningTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            XmlElement digest = add(add(add(ssp, "SigningCertificateV2", null), "Cert", null), "CertDigest", null);
            add(digest, "ds:DigestMethod", null).SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            add(digest, "ds:DigestValue", Convert.ToBase64String(cert.GetCertHash(HashAlgorithmName.SHA256)));

            var formats = new List<(string Ref, string Mime, string Id, string Description)>();
            if (GetConfig("DataObjectFormatObjectReference") != null)
                formats.Add((GetConfig("DataObjectFormatObjectReference"), GetConfig("DataObjectFormatMimeType"), GetConfig("DataObjectFormatObjectIdentifier"), GetConfig("DataObjectFormatDescription")));
            for (int i = 0; GetConfig($"DataObjectFormatObjectReference[{i}]") != null; i++)
                formats.Add((GetConfig($"DataObjectFormatObjectReference[{i}]"), GetConfig($"DataObjectFormatMimeType[{i}]"), GetConfig($"DataObjectFormatObjectIdentifier[{i}]"), GetConfig($"DataObjectFormatDescription[{i}]")));
            if (formats.Count > 0)
            {
                XmlElement sdop = add(sp, "SignedDataObjectProperties", null);
                foreach (var f in formats)
                {
                    XmlElement dof = add(sdop, "DataObjectFormat", null);
                    dof.SetAttribute("ObjectReference", f.Ref);
                    if (f.Description != null)
                        add(dof, "Description", f.Description);
                    if (f.Id != null)
                        add(add(dof, "ObjectIdentifier", null), "Identifier", f.Id);
                    if (f.Mime != null)
                        add(dof, "MimeType", f.Mime);
                }
            }
            return qp;
        }

        /// <summary>xades:SignatureTimeStamp nad exc-c14n(ds:SignatureValue) do UnsignedSignatureProperties.</summary>
        private void AddSignatureTimestamp(XmlElement signature)
        {
            var ns = new XmlNamespaceManager(signature.OwnerDocument.NameTable);
            ns.AddNamespace("ds", NsDs);
            ns.AddNamespace("xades", NsXades);
            var value = new XmlDocument { PreserveWhitespace = true };
            value.LoadXml(signature.SelectSingleNode("ds:SignatureValue", ns).OuterXml);
            var c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(value);
            byte[] data = ((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray();
            byte[] token = RequestTimestamp(data, false).AsSignedCms().Encode();

            XmlDocument d = signature.OwnerDocument;
            XmlElement qp = (XmlElement)signature.SelectSingleNode("ds:Object/xades:QualifyingProperties", ns);
            XmlElement ts = d.CreateElement("xades", "SignatureTimeStamp", NsXades);
            qp.AppendChild(d.CreateElement("xades", "UnsignedProperties", NsXades))
                .AppendChild(d.CreateElement("xades", "UnsignedSignatureProperties", NsXades)).AppendChild(ts);
            ts.AppendChild(d.CreateElement("ds", "CanonicalizationMethod", NsDs)).Attributes.Append(d.CreateAttribute("Algorithm")).Value = SignedXml.XmlDsigExcC14NTransformUrl;
            ts.AppendChild(d.CreateElement("xades", "EncapsulatedTimeStamp", NsXades)).InnerText = Convert.ToBase64String(token);
        }
    }
}
