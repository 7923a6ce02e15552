/*
 * Gets the DER bytes of certificates for trust services from ETSI trusted lists. For an EU
 * territory, it downloads the EU list of trusted lists (LOTL) and finds the pointer to that
 * territory's XML list. It also collects the certificates the LOTL gives for signing that list,
 * then loads the list, checks its root signature against those certificates and extracts the
 * service certificates. The results can be filtered by the subject Organization. The Stream and
 * path overloads parse a list that is already at hand, with no signature check and no filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.XPath;
using SBX509;

namespace RENBERA.Signing.Tools
{
    public class QCertLoader
    {
        /// <summary>
        /// Wraps the download and XPath failures of the LOTL lookup, and a failed signature check
        /// on the territory list, keeping the cause as the inner exception.
        /// </summary>
        public class CertIQException : Exception
        {
            public CertIQException(string message) : base(message)
            {
            }

            public CertIQException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The member name, not the Description, goes into the XPath as the SchemeTerritory value,
        /// so names must match the list's codes (Greece is EL, not GR). Descriptions are only Czech
        /// display names.
        /// </summary>
        public enum EUTerritoryCode
        {
            [Description("Rakousko")]
            AT,
            [Description("Belgie")]
            BE,
            [Description("Bulharsko")]
            BG,
            [Description("Kypr")]
            CY,
            [Description("Česká republika")]
            CZ,
            [Description("Německo")]
            DE,
            [Description("Dánsko")]
            DK,
            [Description("Estonsko")]
            EE,
            [Description("Řecko")]
            EL,
            [Description("Španělsko")]
            ES,
            [Description("Finsko")]
            FI,
            [Description("Francie")]
            FR,
            [Description("Maďarsko")]
            HU,
            [Description("Island")]
            IS,
            [Description("Irsko")]
            IE,
            [Description("Itálie")]
            IT,
            [Description("Lichtenštejnsko")]
            LI,
            [Description("Litva")]
            LT,
            [Description("Lucembursko")]
            LU,
            [Description("Lotyšsko")]
            LV,
            [Description("Malta")]
            MT,
            [Description("Norsko")]
            NO,
            [Description("Nizozemsko")]
            NL,
            [Description("Polsko")]
            PL,
            [Description("Portugalsko")]
            PT,
            [Description("Rumunsko")]
            RO,
            [Description("Švédsko")]
            SE,
            [Description("Slovinsko")]
            SI,
            [Description("Slovensko")]
            SK,
            [Description("Velká Británie")]
            UK
        }

        /// <param name="tslSigners">Doplní certifikáty, kterými podle seznamu EU (LOTL) smí být seznam území podepsán.</param>
        private string GetCertUrlForTerritory(EUTerritoryCode territory, List<X509Certificate2> tslSigners)
        {
            // XmlDocument.Load fetches this URL itself.
            string url = "https://ec.europa.eu/tools/lotl/eu-lotl.xml";
            try
            {
                using (StringReader s = new StringReader(url))
                {
                    var xmldoc = new XmlDocument();
                    xmldoc.Load(url);
                    var nsManager = new XmlNamespaceManager(xmldoc.NameTable);
                    nsManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
                    nsManager.AddNamespace("tsl", "http://uri.etsi.org/02231/v2#");
                    nsManager.AddNamespace("tslx", "http://uri.etsi.org/02231/v2/additionaltypes#");

                    // For CZ this matches a pointer whose SchemeTerritory is 'CZ' and whose
                    // MimeType is the XML trusted-list type, so pointers to other formats of the
                    // same list are skipped.
                    string xpath = string.Format("//tsl:OtherTSLPointer[node()//tsl:OtherInformation/tsl:SchemeTerritory = '{0}' and node()/tsl:OtherInformation/tslx:MimeType = '{1}']/tsl:TSLLocation",
                        Enum.GetName(territory.GetType(), territory),
                        "application/vnd.etsi.tsl+xml");

                    // Only the first match is used. Null means the territory has no XML pointer,
                    // and the caller then returns an empty list.
                    XmlNode location = xmldoc.SelectSingleNode(xpath, nsManager);
                    if (location == null)
                        return null;
                    // The certificates listed with the same pointer become the only keys
                    // IsSignedBy will accept. They are added only when a location was found.
                    foreach (XmlNode node in location.ParentNode.SelectNodes("tsl:ServiceDigitalIdentities/tsl:ServiceDigitalIdentity/tsl:DigitalId/tsl:X509Certificate", nsManager))
                        tslSigners.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(node.InnerText)));
                    return location.InnerText;
                }
            }
            catch (WebException wex)
            {
                // Only WebException and XPathException are wrapped. An XmlException from a
                // malformed LOTL or a FormatException from bad base64 reaches the caller
                // unchanged.
                throw new CertIQException("Nepodařilo se stáhnout soubor obsahující certifikáty QCA.", wex);
            }
            catch (XPathException xpex)
            {
                throw new CertIQException("Chyba při parsování XML obsahující certifikáty QCA", xpex);
            }
        }

        public List<byte[]> GetCACertificates(EUTerritoryCode territory)
        {
            // A null organization name disables filtering in ReadCerts.
            return GetCACertificates(territory, null);
        }

        public List<byte[]> GetCACertificates(EUTerritoryCode territory, string authorityOrganizationName)
        {
            // GetCertUrlForTerritory fills this list, and IsSignedBy reads it afterwards, so the
            // two calls must stay in this order.
            var tslSigners = new List<X509Certificate2>();
            string url = GetCertUrlForTerritory(territory, tslSigners);
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // Whitespace is kept because the signature digest covers the exact text.
                    // Normalised whitespace would change the canonical bytes and make the check
                    // fail.
                    XmlDocument xmldoc = new XmlDocument { PreserveWhitespace = true };
                    xmldoc.Load(url);
                    // Certificates are read only after verification succeeds. If it fails, nothing
                    // is returned and an exception is thrown instead.
                    if (!IsSignedBy(xmldoc, tslSigners))
                        throw new CertIQException("Podpis souboru obsahujícího certifikáty QCA se nepodařilo ověřit.");
                    return ReadCerts(xmldoc, authorityOrganizationName);

                }
                catch (XPathException xpex)
                {
                    // A download failure of the territory list is not caught here and reaches the
                    // caller as it is.
                    throw new Exception("Chyba při parsování XML obsahující certifikáty QCA", xpex);
                }
            }
            // Reached when the LOTL has no XML pointer for the territory.
            return new List<byte[]>();
        }


        /// <summary>
        /// ČR TSL data load from provided CZ_TSL format (https://tsl.gov.cz/publ/TSL-CZ.xml)
        /// https://www.mvcr.cz/clanek/zretezeni-duveryhodnych-seznamu-tsl.aspx#7_czTSLxml
        /// </summary>
        /// <param name="xmlStream"></param>
        /// <returns></returns>
        public List<byte[]> GetCACertificates(Stream xmlStream)
        {
            try
            {
                // Every service certificate in the stream is returned, unfiltered and without
                // checking the list's signature.
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(xmlStream);
                return ReadCerts(xmldoc, null);
            }
            catch (XPathException xpex)
            {
                throw new Exception("Chyba při parsování XML obsahující certifikáty QCA", xpex);
            }
        }


        /// <summary>
        /// ČR TSL data load from provided CZ_TSL format (https://tsl.gov.cz/publ/TSL-CZ.xml)
        /// https://www.mvcr.cz/clanek/zretezeni-duveryhodnych-seznamu-tsl.aspx#7_czTSLxml
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetCACertificates(string tslCZPath)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // Accepts anything XmlDocument.Load accepts, a file path or a URL.
                xmldoc.Load(tslCZPath);
                return ReadCerts(xmldoc, null);
            }
            catch (XPathException xpex)
            {
                throw new Exception("Chyba při parsování XML obsahující certifikáty QCA", xpex);
            }
        }

        /// <summary>
        /// Podpis celého seznamu (ds:Signature v kořeni) musí sedět s některým z certifikátů, které pro území uvádí LOTL.
        /// </summary>
        private static bool IsSignedBy(XmlDocument xmldoc, List<X509Certificate2> tslSigners)
        {
            // Only a Signature element in the xmldsig namespace that is a direct child of the root
            // counts. Without one, the list is rejected.
            XmlElement signature = xmldoc.DocumentElement["Signature", SignedXml.XmlDsigNamespaceUrl];
            if (signature == null)
                return false;
            var signedXml = new SignedXml(xmldoc);
            signedXml.LoadXml(signature);
            // GetAttribute returns an empty string when the root has no Id.
            string rootId = xmldoc.DocumentElement.GetAttribute("Id");
            // One reference must cover the whole document, by an empty URI or by "#" plus the root
            // Id; the rootId test stops a bare "#" from matching a root without an Id.
            // CheckSignature with verifySignatureOnly true checks the signature with the
            // certificate's key and skips chain validation. Any one signer is enough, and an empty
            // signer list gives false.
            return signedXml.SignedInfo.References.Cast<Reference>().Any(x => x.Uri == "" || (rootId != "" && x.Uri == "#" + rootId))
                && tslSigners.Any(x => signedXml.CheckSignature(x, true));
        }

        private List<byte[]> ReadCerts(XmlDocument xmldoc, string authorityOrganizationName)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmldoc.NameTable);
            namespaceManager.AddNamespace("tsl", "http://uri.etsi.org/02231/v2#");
            namespaceManager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            namespaceManager.AddNamespace("ecc", "http://uri.etsi.org/TrstSvc/SvcInfoExt/eSigDir-1999-93-EC-TrustedList/#");
            namespaceManager.AddNamespace("tslx", "http://uri.etsi.org/02231/v2/additionaltypes#");
            namespaceManager.AddNamespace("xades", "http://uri.etsi.org/01903/v1.3.2#");
            namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            // Absolute path to the current certificate of each service. Certificates elsewhere,
            // such as in service history, are not selected.
            string xpath = "//tsl:TrustServiceProviderList/tsl:TrustServiceProvider/tsl:TSPServices/tsl:TSPService/tsl:ServiceInformation/tsl:ServiceDigitalIdentity/tsl:DigitalId/tsl:X509Certificate";
            XmlNodeList nodes = xmldoc.SelectNodes(xpath, namespaceManager);

            // 1000 is only the initial capacity; the list grows as needed.
            List<byte[]> result = new List<byte[]>(1000);

            foreach (var node in nodes)
            {
                byte[] cert1 = Convert.FromBase64String(((XmlNode)node).InnerText);
                // With a null or empty name every certificate is kept.
                if (!string.IsNullOrEmpty(authorityOrganizationName))
                {
                    //musí se filtrovat jen vybrané CA
                    TElX509Certificate cert2 = new TElX509Certificate();
                    // The bytes are parsed with SBX509 only to read the subject Organization. The
                    // comparison is exact and case-sensitive.
                    cert2.LoadFromBuffer(cert1);

                    if (cert2.SubjectName.Organization != authorityOrganizationName)
                    {
                        // The parsed certificate is released on both the skip path and the keep
                        // path.
                        cert2.Dispose();
                        continue;
                    }
                    cert2.Dispose();
                }

                // The decoded bytes are stored exactly as they appear in the list.
                result.Add(cert1);
            }
            return result;
        }
    }
}
