/*
 * Produces XAdES signatures over streams with the SecureBlackbox XAdESSigner, either as a new
 * signature or as a further signature added to a document that already holds one. Static maps are
 * filled once by the static constructor and translate the enum choices in the settings object into
 * library values. Each signing method builds its own signer, applies the shared options (through
 * GeneralSettings or inline), sets certificate, streams and signature form, adds the XMLReference
 * that fits that form, then calls Sign. Sign and AddAnotherSign dispatch on the configured kind to
 * per-form methods, while Sign2 and AddAnotherSign2 cover all forms in one body. When timestamping
 * is on, a notification handler relays signer events to the timestamp helper.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Tools.NewAPI;
using MimeTypeMap.List;
using nsoftware.SecureBlackbox;
using SBXMLCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using static RENBERA.Signing.Sign.Xades.Settings.XAdESSettings;

namespace RENBERA.Signing.Sign.Xades
{
    /// <summary>
    /// Holds one settings object and two logs per instance; every signing call creates and disposes
    /// its own signer, so no signer state carries over between calls.
    /// </summary>
    public class XAdESSign
    {
        /// <summary>
        /// Read by every settings-driven signing call and by the notification handler for hash,
        /// canonicalization, level, kind, timestamp and proxy options.
        /// </summary>
        private Settings.XAdESSettings _settings;
        /// <summary>
        /// Never null after construction; handed to the timestamp helper on each signer
        /// notification.
        /// </summary>
        private IBaseLog _log;
        private ICertValidationLog _certValidationLog;

        /// <summary>
        /// Each map turns a settings enum into the library value; the indexer lookups in the
        /// signing methods depend on the Init_ methods having added every enum value the settings
        /// can hold.
        /// </summary>
        public static TypeMapper<eHashAlgorithm, string> _HashAlgorithmMap = new TypeMapper<eHashAlgorithm, string>();
        public static TypeMapper<eCanonizationMethod, XMLCanonicalizationMethods> _CanonizationMethodMap = new TypeMapper<eCanonizationMethod, XMLCanonicalizationMethods>();
        public static TypeMapper<eSignKind, XMLSignatureTypes> _SignKindMap = new TypeMapper<eSignKind, XMLSignatureTypes>();
        public static TypeMapper<eXAdESType, AdESSignatureLevels> _XAdESTypeMap = new TypeMapper<eXAdESType, AdESSignatureLevels>();
        /// <summary>
        /// Converts the same hash choice into the timestamp helper's digest enum, so the timestamp
        /// request uses the signature's hash; for example, SHA256 maps to
        /// eDigestHashAlgorithm.SHA256.
        /// </summary>
        public static TypeMapperOneWay<eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm> _HashAlgorithmTspDigestMap = new TypeMapperOneWay<eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm>();


        /// <summary>
        /// Runs once, before the first instance is created or any static member is read, so all
        /// maps are filled before any signing method indexes them.
        /// </summary>
        static XAdESSign()
        {
            Init_HashAlgorithm();
            Init_CanonizationMethod();
            Init_SignKind();
            Init_XAdESType();

            Init_HashAlgorithmDigestTsp();
        }

        private static void Init_HashAlgorithm()
        {
            // The values are algorithm names assigned to NewSignature.HashAlgorithm, the same form
            // the fixed-setting methods below pass directly as "SHA256".
            _HashAlgorithmMap.Add(eHashAlgorithm.SHA1, "SHA1");
            _HashAlgorithmMap.Add(eHashAlgorithm.SHA256, "SHA256");
            _HashAlgorithmMap.Add(eHashAlgorithm.SHA384, "SHA384");
            _HashAlgorithmMap.Add(eHashAlgorithm.SHA512, "SHA512");
        }

        private static void Init_HashAlgorithmDigestTsp()
        {
            _HashAlgorithmTspDigestMap.Add(eHashAlgorithm.SHA1, TSPServerCommon.eDigestHashAlgorithm.SHA1);
            _HashAlgorithmTspDigestMap.Add(eHashAlgorithm.SHA256, TSPServerCommon.eDigestHashAlgorithm.SHA256);
            _HashAlgorithmTspDigestMap.Add(eHashAlgorithm.SHA384, TSPServerCommon.eDigestHashAlgorithm.SHA384);
            _HashAlgorithmTspDigestMap.Add(eHashAlgorithm.SHA512, TSPServerCommon.eDigestHashAlgorithm.SHA512);
        }

        private static void Init_CanonizationMethod()
        {
            _CanonizationMethodMap.Add(eCanonizationMethod.Canonical, XMLCanonicalizationMethods.xcmCanonical);
            _CanonizationMethodMap.Add(eCanonizationMethod.CanonicalExclusive, XMLCanonicalizationMethods.xcmCanonicalExclusive);
            _CanonizationMethodMap.Add(eCanonizationMethod.CanonicalExclusiveWithComments, XMLCanonicalizationMethods.xcmCanonicalExclusiveWithComments);
            _CanonizationMethodMap.Add(eCanonizationMethod.CanonicalMinimal, XMLCanonicalizationMethods.xcmCanonicalMinimal);
            _CanonizationMethodMap.Add(eCanonizationMethod.CanonicalWithComments, XMLCanonicalizationMethods.xcmCanonicalWithComments);
            _CanonizationMethodMap.Add(eCanonizationMethod.CanonicalWithComments_1_1, XMLCanonicalizationMethods.xcmCanonicalWithComments_1_1);
            _CanonizationMethodMap.Add(eCanonizationMethod.Canonical_1_1, XMLCanonicalizationMethods.xcmCanonical_1_1);
            _CanonizationMethodMap.Add(eCanonizationMethod.None, XMLCanonicalizationMethods.xcmNone);
        }

        private static void Init_SignKind()
        {
            // External is the settings name for the library's detached type, so Sign2 and
            // AddAnotherSign2, which test the mapped value against xmlSignatureDetached, treat
            // External as detached.
            _SignKindMap.Add(eSignKind.Enveloping, XMLSignatureTypes.xmlSignatureEnveloping);
            _SignKindMap.Add(eSignKind.Enveloped, XMLSignatureTypes.xmlSignatureEnveloped);
            _SignKindMap.Add(eSignKind.External, XMLSignatureTypes.xmlSignatureDetached);
        }

        private static void Init_XAdESType()
        {
            // Plain and Extended levels map one to one; ProfileLikeSettings switches on the mapped
            // library level, not on eXAdESType.
            _XAdESTypeMap.Add(eXAdESType.xafA, AdESSignatureLevels.xalA);
            _XAdESTypeMap.Add(eXAdESType.xafBasic, AdESSignatureLevels.xalBasic);
            _XAdESTypeMap.Add(eXAdESType.xafBES, AdESSignatureLevels.xalBES);
            _XAdESTypeMap.Add(eXAdESType.xafC, AdESSignatureLevels.xalC);
            _XAdESTypeMap.Add(eXAdESType.xafEPES, AdESSignatureLevels.xalEPES);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedA, AdESSignatureLevels.xalExtendedA);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedBES, AdESSignatureLevels.xalExtendedBES);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedC, AdESSignatureLevels.xalExtendedC);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedEPES, AdESSignatureLevels.xalExtendedEPES);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedT, AdESSignatureLevels.xalExtendedT);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedX, AdESSignatureLevels.xalExtendedX);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedXL, AdESSignatureLevels.xalExtendedXL);
            _XAdESTypeMap.Add(eXAdESType.xafExtendedXLong, AdESSignatureLevels.xalExtendedXLong);
            _XAdESTypeMap.Add(eXAdESType.xafT, AdESSignatureLevels.xalT);
            _XAdESTypeMap.Add(eXAdESType.xafUnknown, AdESSignatureLevels.xalUnknown);
            _XAdESTypeMap.Add(eXAdESType.xafX, AdESSignatureLevels.xalX);
            _XAdESTypeMap.Add(eXAdESType.xafXL, AdESSignatureLevels.xalXL);
        }

        /// <summary>
        /// Null logs are replaced by shared null-object defaults so later code can log without
        /// checks; settings are stored as given.
        /// </summary>
        public XAdESSign(Settings.XAdESSettings settings, IBaseLog log, ICertValidationLog certValidLog)
        {
            this._log = log ?? BaseLog_Null.Default;
            this._certValidationLog = certValidLog ?? CertValidationLog_Null.Default;
            _settings = settings;
        }

        /// <summary>
        /// Loads the stream into an XML DOM document and disposes it straight away; nothing is kept
        /// or returned, so the call only exercises loading the input.
        /// </summary>
        public void Test(Stream input)
        {
            using (TElXMLDOMDocument doc = new TElXMLDOMDocument())
            {
                doc.LoadFromStream(input);
            }
        }

        /// <summary>
        /// Single-body form of Sign: it maps SignKind to the library type and then runs whichever
        /// of the three form blocks matches, using the same references and config strings as
        /// Sign_Detached, Sign_Enveloping and Sign_Enveloped. Unlike GeneralSettings, it sets the
        /// hash algorithm only just before Sign.
        /// </summary>
        public void Sign2(Stream input, Stream output, Certificate cert, string detachedSourceFileName)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                signer.NewSignature.CanonicalizationMethod = _CanonizationMethodMap[_settings.CanonizationMethod];
                signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
                signer.NewSignature.Level = _XAdESTypeMap[_settings.XAdESType];

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = _SignKindMap[_settings.SignKind];
                signer.NewSignature.XMLElement = "";
                signer.InputStream = input;
                signer.OutputStream = output;

                // Options without a typed property are passed as key=value strings through Config.
                signer.Config("XMLFormatting=auto");

                if (signer.NewSignature.SignatureType == XMLSignatureTypes.xmlSignatureDetached)
                {
                    // Only the file name becomes the resource URI; for example, C:\in\report.pdf
                    // gives report.pdf.
                    signer.Config("DetachedResourceURI=" + Path.GetFileName(detachedSourceFileName));
                    signer.Config("InputType=data");

                    ProfileLikeSettings(signer, detachedSourceFileName);
                }

                if (signer.NewSignature.SignatureType == XMLSignatureTypes.xmlSignatureEnveloping)
                {
                    // Object ID, reference and format entry form a chain: the data sits in an
                    // Object with ID PdfSigner-ref1, the reference points at #PdfSigner-ref1 and
                    // has ID PdfSigner-id-Reference-1, and the format entry points at that
                    // reference ID. Renaming one part without the others breaks the link.
                    signer.Config("EnvelopingObjectID=PdfSigner-ref1");

                    using (XMLReference xMLReference = new XMLReference())
                    {
                        xMLReference.ID = "PdfSigner-id-Reference-1";
                        xMLReference.TargetXMLElement = string.Empty;
                        xMLReference.URI = "#PdfSigner-ref1";
                        signer.References.Add(xMLReference);
                    }

                    signer.Config("DataObjectFormatObjectReference=#PdfSigner-id-Reference-1");
                    signer.Config("DataObjectFormatMimeType=application/xml");
                    signer.Config("DataObjectFormatObjectIdentifier=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");
                }

                if (signer.NewSignature.SignatureType == XMLSignatureTypes.xmlSignatureEnveloped)
                {
                    using (var refx = new XMLReference())
                    {
                        // An empty URI references the whole input document. The XPath filter below
                        // removes every ds:Signature subtree from it, and that is why the
                        // enveloped-signature transform is switched off.
                        refx.URI = "";
                        refx.ID = "Reference-1";
                        refx.UseEnvelopedSignatureTransform = false;
                        refx.UseXPathTransform = true;
                        // Because every ds:Signature is excluded, a signature already in the
                        // document does not enter this digest, which lets AddAnotherSign_Enveloped
                        // reuse the same reference.
                        refx.XPathExpression = "not(ancestor-or-self::ds:Signature)";
                        // Declares the ds prefix that the expression above uses.
                        refx.XPathPrefixList = "ds";
                        signer.References.Add(refx);
                    }
                }

                // Timestamp settings apply only when enabled; the server object receives the
                // digest that matches the signature hash, taken from the TSP map.
                if (_settings.TSP_Settings.IncludeTSP)
                {
                    TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, x => signer.Config(x));
                    signer.TimestampServer = TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmTspDigestMap[_settings.HashAlgorithm]);
                }

                // The handler is attached on every call here, whether or not timestamping is on.
                signer.OnNotification += Signer_OnNotification;
                ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap[_settings.HashAlgorithm];
                signer.Sign();
            }
        }

        /// <summary>
        /// Dispatches on the configured kind; a kind outside these three matches no branch, and
        /// nothing is written to output.
        /// </summary>
        public void Sign(Stream input, Stream output, Certificate cert, string detachedSourceFileName)
        {
            if (_settings.SignKind == eSignKind.Enveloping)
            {
                Sign_Enveloping(input, output, cert);
            }
            else if (_settings.SignKind == eSignKind.Enveloped)
            {
                Sign_Enveloped(input, output, cert);
            }
            else if (_settings.SignKind == eSignKind.External)
            {
                Sign_Detached(input, output, cert, detachedSourceFileName);
            }
        }

        /// <summary>
        /// Signs XML input with the signature placed inside it; the reference covers the whole
        /// document minus any ds:Signature elements.
        /// </summary>
        public void Sign_Enveloped(Stream inputSourceFile, Stream outputXades, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                // GeneralSettings does not set the type, certificate or streams, so each caller
                // sets those itself afterwards.
                GeneralSettings(signer);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloped;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = inputSourceFile;
                signer.OutputStream = outputXades;

                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.URI = "";
                    xMLReference.ID = "Reference-1";
                    xMLReference.UseEnvelopedSignatureTransform = false;
                    xMLReference.UseXPathTransform = true;
                    xMLReference.XPathExpression = "not(ancestor-or-self::ds:Signature)";
                    xMLReference.XPathPrefixList = "ds";
                    signer.References.Add(xMLReference);
                }

                signer.Sign();
            }
        }

        /// <summary>
        /// Wraps the input in an Object element inside the signature, using the ref1 IDs;
        /// AddAnotherSign_Enveloping uses ref2 IDs instead.
        /// </summary>
        public void Sign_Enveloping(Stream inputSourceFile, Stream outputXades, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                GeneralSettings(signer);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloping;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = inputSourceFile;
                signer.OutputStream = outputXades;

                signer.Config("EnvelopingObjectID=PdfSigner-ref1");

                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.ID = "PdfSigner-id-Reference-1";
                    xMLReference.TargetXMLElement = string.Empty;
                    xMLReference.URI = "#PdfSigner-ref1";
                    signer.References.Add(xMLReference);
                }

                signer.Config("DataObjectFormatObjectReference=#PdfSigner-id-Reference-1");
                signer.Config("DataObjectFormatMimeType=application/xml");
                // The MIME type and object identifier URI are fixed here, whatever the input
                // contains.
                signer.Config("DataObjectFormatObjectIdentifier=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");

                signer.Sign();
            }
        }

        /// <summary>
        /// Writes a signature that only references the data: the input stream supplies the bytes to
        /// digest, and the reference names the source by its bare file name.
        /// </summary>
        public void Sign_Detached(Stream inputSourceFile, Stream outputXades, Certificate cert, string detachedSourceFileName)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                GeneralSettings(signer);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureDetached;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = inputSourceFile;
                signer.OutputStream = outputXades;
                signer.Config("DetachedResourceURI=" + Path.GetFileName(detachedSourceFileName));
                signer.Config("InputType=data");

                // Adds the reference and format entries only for BES, T and XL levels; for any
                // other level no reference is added before Sign.
                ProfileLikeSettings(signer, detachedSourceFileName);

                signer.Sign();
            }
        }

        /// <summary>
        /// Copies the shared settings onto a fresh signer and must run before Sign. Because each
        /// caller creates a new signer, each signer gets exactly one handler subscription from
        /// here.
        /// </summary>
        private void GeneralSettings(XAdESSigner signer)
        {
            signer.NewSignature.CanonicalizationMethod = _CanonizationMethodMap[_settings.CanonizationMethod];
            signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
            signer.NewSignature.Level = _XAdESTypeMap[_settings.XAdESType];

            signer.NewSignature.HashAlgorithm = _HashAlgorithmMap[_settings.HashAlgorithm];

            signer.Config("XMLFormatting=auto");

            if (_settings.TSP_Settings.IncludeTSP)
            {
                TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, x => signer.Config(x));
                signer.TimestampServer = TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmTspDigestMap[_settings.HashAlgorithm]);
            }

            // Attached unconditionally; the handler itself decides what to do with each event
            // through the timestamp helper.
            signer.OnNotification += Signer_OnNotification;
            ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);
        }

        /// <summary>
        /// Adds a further signature to an already signed document, in one body for all kinds. The
        /// signer is opened on the input, signed, then closed with true to save; on any exception
        /// it is closed with false and the exception is rethrown. For detached input it sets
        /// DataType and InputType to XML, unlike Sign_Detached, and the notification handler is
        /// attached only when timestamping is enabled.
        /// </summary>
        public void AddAnotherSign2(Stream input, Stream output, Certificate cert, string detachedSourceFileName)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                signer.NewSignature.CanonicalizationMethod = _CanonizationMethodMap[_settings.CanonizationMethod];
                signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
                signer.NewSignature.Level = _XAdESTypeMap[_settings.XAdESType];

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = _SignKindMap[_settings.SignKind];
                signer.NewSignature.XMLElement = "";

                if (signer.NewSignature.SignatureType == XMLSignatureTypes.xmlSignatureDetached)
                {
                    signer.DataType = XAdESSignerDataTypes.xAdESDataXMLData;

                    ProfileLikeSettings(signer, detachedSourceFileName);
                }


                signer.InputStream = input;
                signer.OutputStream = output;

                if (signer.NewSignature.SignatureType == XMLSignatureTypes.xmlSignatureDetached)
                {
                    signer.Config("InputType=XML");
                }


                if (_settings.TSP_Settings.IncludeTSP)
                {
                    signer.OnNotification += Signer_OnNotification;
                    TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, x => signer.Config(x));
                    signer.TimestampServer = TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmTspDigestMap[_settings.HashAlgorithm]);
                }

                ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap[_settings.HashAlgorithm];

                // Open reads the existing document from InputStream, so both streams have to be
                // assigned before this call.
                signer.Open();
                try
                {
                    signer.Sign();

                    signer.Close(true);
                }
                catch
                {
                    // Close(false) discards the unfinished changes, and a bare throw keeps the
                    // original exception and stack trace.
                    signer.Close(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Routes by kind. External always throws, so a detached signature never gets a second
        /// signature here; any other unlisted kind does nothing.
        /// </summary>
        public void AddAnotherSign(Stream input, Stream output, Certificate cert, string detachedSourceFileName)
        {
            if (_settings.SignKind == eSignKind.Enveloped)
            {
                AddAnotherSign_Enveloped(input, output, cert);
            }
            else if (_settings.SignKind == eSignKind.Enveloping)
            {
                AddAnotherSign_Enveloping(input, output, cert);
            }
            else if (_settings.SignKind == eSignKind.External)
            {
                //detched nejde pridat druhy podpis pokial sa nedovera sudruhemu formatu
                throw new Exception("K externimu xades podpisu nelze pridavat dalsi podpisy pouze vytvaret dalsi externi xades podpisy.");
            }
        }

        /// <summary>
        /// Uses the same reference as Sign_Enveloped. Because the XPath filter drops every
        /// ds:Signature, the signature already in the input is not part of the new digest.
        /// </summary>
        public void AddAnotherSign_Enveloped(Stream input, Stream output, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                GeneralSettings(signer);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloped;
                signer.NewSignature.XMLElement = "";
                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.URI = "";
                    xMLReference.ID = "Reference-1";
                    xMLReference.UseEnvelopedSignatureTransform = false;
                    xMLReference.UseXPathTransform = true;
                    xMLReference.XPathExpression = "not(ancestor-or-self::ds:Signature)";
                    xMLReference.XPathPrefixList = "ds";
                    signer.References.Add(xMLReference);
                }
                // Streams are set after the reference and before Open, which reads from the input.
                signer.InputStream = input;
                signer.OutputStream = output;
                signer.Open();
                try
                {
                    signer.Sign();
                    signer.Close(true);
                }
                catch
                {
                    signer.Close(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses ref2 IDs so the new Object, reference and format entry do not repeat PdfSigner-ref1
        /// and PdfSigner-id-Reference-1, which Sign_Enveloping writes into the same document.
        /// </summary>
        public void AddAnotherSign_Enveloping(Stream input, Stream output, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                GeneralSettings(signer);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloping;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = input;
                signer.OutputStream = output;
                signer.Config("EnvelopingObjectID=PdfSigner-ref2");
                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.ID = "PdfSigner-id-Reference-2";
                    xMLReference.TargetXMLElement = string.Empty;
                    xMLReference.URI = "#PdfSigner-ref2";
                    signer.References.Add(xMLReference);
                }
                signer.Config("DataObjectFormatObjectReference=#PdfSigner-id-Reference-2");
                signer.Config("DataObjectFormatMimeType=application/xml");
                signer.Config("DataObjectFormatObjectIdentifier=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");

                signer.Open();
                try
                {
                    signer.Sign();
                    signer.Close(true);
                }
                catch
                {
                    signer.Close(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fixed-setting form of AddAnotherSign_Enveloped: canonical XML, BES level and SHA256
        /// whatever the settings say, with no timestamp, proxy or notification handler.
        /// </summary>
        public void AddAnotherSign_Test(Stream input, Stream output, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                signer.NewSignature.CanonicalizationMethod = XMLCanonicalizationMethods.xcmCanonical;
                signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
                signer.NewSignature.Level = AdESSignatureLevels.xalBES;

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloped;
                signer.NewSignature.XMLElement = "";

                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.URI = "";
                    xMLReference.ID = "Reference-1";
                    xMLReference.UseEnvelopedSignatureTransform = false;
                    xMLReference.UseXPathTransform = true;
                    xMLReference.XPathExpression = "not(ancestor-or-self::ds:Signature)";
                    xMLReference.XPathPrefixList = "ds";
                    signer.References.Add(xMLReference);
                    // Here the streams, the hash and the whole open-sign-close sequence sit inside
                    // the reference's using block, so Sign runs before the reference object is
                    // disposed.
                    signer.InputStream = input;
                    signer.OutputStream = output;

                    signer.NewSignature.HashAlgorithm = "SHA256";

                    signer.Open();
                    try
                    {
                        signer.Sign();
                        signer.Close(true);
                    }
                    catch
                    {
                        signer.Close(false);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// Fixed-setting form of AddAnotherSign_Enveloping: same ref2 IDs, canonical XML, BES level
        /// and SHA256, with no timestamp or proxy.
        /// </summary>
        public void AddAnotherSign_Test_Enveloping(Stream input, Stream output, Certificate cert)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                signer.NewSignature.CanonicalizationMethod = XMLCanonicalizationMethods.xcmCanonical;
                signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
                signer.NewSignature.Level = AdESSignatureLevels.xalBES;

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureEnveloping;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = input;
                signer.OutputStream = output;

                signer.NewSignature.HashAlgorithm = "SHA256";

                signer.Config("EnvelopingObjectID=PdfSigner-ref2");
                using (XMLReference xMLReference = new XMLReference())
                {
                    xMLReference.ID = "PdfSigner-id-Reference-2";
                    xMLReference.TargetXMLElement = string.Empty;
                    xMLReference.URI = "#PdfSigner-ref2";
                    signer.References.Add(xMLReference);
                }
                signer.Config("DataObjectFormatObjectReference=#PdfSigner-id-Reference-2");
                signer.Config("DataObjectFormatMimeType=application/xml");
                signer.Config("DataObjectFormatObjectIdentifier=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");

                signer.Open();
                try
                {
                    signer.Sign();
                    signer.Close(true);
                }
                catch
                {
                    signer.Close(false);
                    throw;
                }


            }
        }

        /// <summary>
        /// Fixed-setting detached signature. The level is BES, so ProfileLikeSettings always adds
        /// the Reference-1 entries here.
        /// </summary>
        public void Sign_Test_External(Stream input, Stream output, Certificate cert, string sourceFilename)
        {
            using (XAdESSigner signer = new XAdESSigner())
            {
                signer.NewSignature.CanonicalizationMethod = XMLCanonicalizationMethods.xcmCanonical;
                signer.NewSignature.XAdESVersion = XAdESVersions.xadesVersion141;
                signer.NewSignature.Level = AdESSignatureLevels.xalBES;

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = XMLSignatureTypes.xmlSignatureDetached;
                signer.NewSignature.XMLElement = "";
                signer.InputStream = input;
                signer.OutputStream = output;
                signer.Config("DetachedResourceURI=" + Path.GetFileName(sourceFilename));
                signer.Config("InputType=data");
                signer.Config("XMLFormatting=auto");

                // The name is already reduced to a file name; ProfileLikeSettings_Bes applies
                // Path.GetFileName again and gets the same value.
                ProfileLikeSettings(signer, Path.GetFileName(sourceFilename));

                signer.NewSignature.HashAlgorithm = "SHA256";
                signer.Sign();
            }
        }

        /// <summary>
        /// Casts sender back to the signer so config strings from the helper reach the signer that
        /// raised the event; the handler is only ever attached to XAdESSigner instances.
        /// </summary>
        private void Signer_OnNotification(object sender, XAdESSignerNotificationEventArgs e)
        {
            TSPServerCommon.TSPProcessNotificationEvents(e.EventID, e.EventParam, x => ((XAdESSigner)sender).Config(x), _settings.TSP_Settings, _settings.ProxySettings, _log);
        }

        #region
        /// <summary>
        /// Picks the extra setup from the level already set on NewSignature, so it must run after
        /// Level is assigned, as every caller does. BES and T levels get only the detached
        /// reference and format entries; XL levels get those plus the LT options; other levels,
        /// such as EPES or A, get neither.
        /// </summary>
        private void ProfileLikeSettings(XAdESSigner signer, string detachedSourceFileName)
        {
            switch (signer.NewSignature.Level)
            {
                case AdESSignatureLevels.xalBES:
                case AdESSignatureLevels.xalExtendedBES:
                    ProfileLikeSettings_Bes(signer, detachedSourceFileName);
                    break;
                case AdESSignatureLevels.xalT:
                case AdESSignatureLevels.xalExtendedT:
                    ProfileLikeSettings_Bes(signer, detachedSourceFileName);
                    break;
                case AdESSignatureLevels.xalXL:
                case AdESSignatureLevels.xalExtendedXL:
                    ProfileLikeSettings_Bes(signer, detachedSourceFileName);
                    ProfileLikeSettings_LT(signer);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The reference ID Reference-1 is the target of the format entry's #Reference-1. Its URI
        /// is the bare file name, matching the DetachedResourceURI that callers set.
        /// </summary>
        private void ProfileLikeSettings_Bes(XAdESSigner signer, string detachedSourceFileName)
        {
            using (XMLReference reference = new XMLReference())
            {
                reference.ID = "Reference-1";
                reference.TargetXMLElement = "";
                reference.URI = Path.GetFileName(detachedSourceFileName);

                signer.References.Add(reference);
            }

            signer.Config("DataObjectFormatObjectReference=#Reference-1");
            // The MIME type comes from the file extension, not from the stream contents.
            signer.Config("DataObjectFormatMimeType=" + Helper_GetMimeType(detachedSourceFileName));
            signer.Config("DataObjectFormatObjectIdentifier=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");
        }

        /// <summary>
        /// Sets both options to none; for XL levels this runs after the BES entries are in place.
        /// </summary>
        private void ProfileLikeSettings_LT(XAdESSigner signer)
        {
            signer.Config("RefsTimestampType=none");
            signer.Config("ValidationDataRefsDetails=none");
        }

        /// <summary>
        /// Looks up MIME types by the file's extension and returns the first match; for example, a
        /// .pdf name gives the first type listed for .pdf. When the lookup yields no entries, it
        /// returns application/octet-stream.
        /// </summary>
        private string Helper_GetMimeType(string fileName)
        {

            IEnumerable<string> mimeTypes = MimeTypeMap.List.MimeTypeMap.GetMimeType(Path.GetExtension(fileName));
            string defaultValue = "application/octet-stream";

            if (mimeTypes.Count() > 0)
            {
                return mimeTypes.First();
            }
            else
            {
                return defaultValue;
            }
        }
        #endregion

    }
}
