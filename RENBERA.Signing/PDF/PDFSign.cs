using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.Enums.PDFSign;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;
using RENBERA.Signing.PDF.WidgetSignature;
using SBCustomCertStorage;
using SBHTTPTSPClient;
using SBPAdES;
using SBPDF;
using SBX509;

namespace RENBERA.Signing.PDF
{
    /// <summary>
    /// IsPermanentException true marks failures a retry cannot fix, such as an unopenable or
    /// unsigned file. False allows a retry, as with incomplete revocation data.
    /// </summary>
    public class PDFSignException : Exception
    {
        /// <summary>
        /// Chyba, kterou opakování nespraví (např. soubor bez podpisu).
        /// </summary>
        public bool IsPermanentException { get; }

        public PDFSignException(string message, bool isPermanentException, Exception innerException = null)
            : base(message, innerException)
        {
            IsPermanentException = isPermanentException;
        }
    }

    /// <summary>
    /// Nejvyšší verze RSA podpisu, kterou certifikát dovolí: RSA klíč umí RSASSA-PSS (PKCS#1 v2.1), jinak PKCS#1 v1.5.
    /// </summary>
    public static class Detector_HighestSignatureVersion
    {
        public enum eSignatureVersion
        {
            PKCS1_v15,
            PKCS1_v21_PSS,
        }

        /// <summary>
        /// Picks PSS for any RSA key unless the hash is SHA-1. Non-RSA keys (GetRSAPublicKey
        /// returns null) and SHA-1 both give v1.5.
        /// </summary>
        public static eSignatureVersion Detect(TElX509Certificate cert, int hashAlgorithm)
        {
            using (var ms = new MemoryStream())
            {
                // The certificate is round-tripped through bytes so its key can be read with the
                // .NET X509 API.
                cert.SaveToStream(ms);
                using (var x509 = X509CertificateLoader.LoadCertificate(ms.ToArray()))
                using (var rsa = x509.GetRSAPublicKey())
                {
                    bool pss = rsa != null && hashAlgorithm != TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA1;
                    return pss ? eSignatureVersion.PKCS1_v21_PSS : eSignatureVersion.PKCS1_v15;
                }
            }
        }
    }

    /// <summary>
    /// Podpis PDF (PAdES B/T), data pro ověření (LT) a časové razítko dokumentu (LTA).
    /// </summary>
    public class PDFSign
    {
        /// <summary>
        /// Pořadí podpisů a časových razítek dokumentu v souboru.
        /// </summary>
        public enum eSignatureLayout
        {
            PDFSignature,
            DocumentTsp,
        }

        /// <summary>
        /// Every settings enum value that can be configured needs an entry here, added in the
        /// static constructor.
        /// </summary>
        public static TypeMapper<SignSettings.eHashAlgorithm, int> _HashAlgorithmMap = new TypeMapper<SignSettings.eHashAlgorithm, int>();
        public static TypeMapper<TSP_Settings.eHashAlgorithm, int> _TSPHashAlgorithmMap = new TypeMapper<TSP_Settings.eHashAlgorithm, int>();
        public static TypeMapper<Detector_HighestSignatureVersion.eSignatureVersion, SignSettings.RSASignatureVersion> Map_RSASignatureVersion = new TypeMapper<Detector_HighestSignatureVersion.eSignatureVersion, SignSettings.RSASignatureVersion>();

        static PDFSign()
        {
            _HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha1, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA1);
            _HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha256, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA256);
            _HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha384, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA384);
            _HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha512, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA512);

            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA1, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA1);
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA256, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA256);
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA384, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA384);
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA512, TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA512);

            Map_RSASignatureVersion.Add(Detector_HighestSignatureVersion.eSignatureVersion.PKCS1_v15, SignSettings.RSASignatureVersion.PKCS_PSS15);
            Map_RSASignatureVersion.Add(Detector_HighestSignatureVersion.eSignatureVersion.PKCS1_v21_PSS, SignSettings.RSASignatureVersion.PKCS_PSS21);
        }

        readonly SignSettings _settings;
        readonly PDFLog _log;
        readonly ICertValidationLog _certLog;
        /// <summary>
        /// Empty by default, so signing works without any embedded fonts.
        /// </summary>
        List<EmbededFontSource> _sourceFontsToEmbeded = new();

        public PDFSign(SignSettings settings, PDFLog log, ICertValidationLog certLog)
        {
            _settings = settings;
            _log = log;
            _certLog = certLog;
        }

        public void Set_sourceFontsToEmbeded(IEnumerable<EmbededFontSource> sourceFontsToEmbeded)
        {
            // Copied with ToList so later changes to the caller's sequence do not affect signing.
            _sourceFontsToEmbeded = sourceFontsToEmbeded.ToList();
        }

        /// <summary>
        /// Podepíše soubor (přepíše ho). PAdES-B, s časovým razítkem PAdES-T.
        /// </summary>
        /// <param name="findFreePosition">Posunout viditelný podpis mimo podpisy, které už v dokumentu jsou.</param>
        public void Sign(string pdfFile, TElX509Certificate cert, bool findFreePosition = false)
        {
            // The backup is taken before the file is opened, because signing rewrites it in place.
            if (_settings.CreateBackupBeforeSign)
            {
                CreatePdfBackup(pdfFile);
            }
            _log.Log("Sign", "Podepisuji \"{0}\"", pdfFile);
            using (var fs = new FileStream(pdfFile, FileMode.Open, FileAccess.ReadWrite))
            using (var document = new TElPDFDocument())
            {
                try
                {
                    document.Open(fs);
                }
                catch (Exception ex)
                {
                    // dokument, který nelze otevřít, opakování nespraví
                    throw new PDFSignException(ex.Message, true, ex);
                }
                // This snapshot is taken before AddSignature, so the new signature is not among
                // those MoveToFreePlace avoids.
                var existing = document.Signatures.ToArray();
                var signature = document.get_Signatures(document.AddSignature());
                // Signing time is in UTC.
                signature.SigningTime = DateTime.UtcNow;
                signature.AuthorName = cert.SubjectName.CommonName;
                signature.Reason = _settings.SignReason;
                signature.Location = _settings.SignLocation;
                // Certification set to true makes this a certifying signature that locks the
                // document.
                signature.Certification = _settings.LockDocument;

                var storage = new TElMemoryCertStorage();
                storage.Add(cert, true);
                // PSS follows the settings value, not Detector_HighestSignatureVersion. Without
                // IncludeTSP no timestamp client is set, so the result is PAdES-B instead of
                // PAdES-T.
                signature.Handler = new TElPDFAdvancedPublicKeySecurityHandler
                {
                    CertStorage = storage,
                    HashAlgorithm = _HashAlgorithmMap[_settings.HashAlgorithm],
                    RSAPSS = _settings.SignatureVersion == SignSettings.RSASignatureVersion.PKCS_PSS21,
                    PAdESSignatureType = TSBPAdESSignatureType.pastEnhanced,
                    TSPClient = _settings.TSP_Settings.IncludeTSP ? Create_TSPClient() : null,
                };

                if (_settings.SignLook.Visibility)
                {
                    signature.Invisible = false;
                    // Get_Pages always returns at least one page, which the pages.Min() calls rely
                    // on.
                    var pages = Get_Pages(_settings.SignLook.Pages, document.PageCount);
                    var apply = new SignatureWidgetPropsApply(signature.WidgetProps, _sourceFontsToEmbeded);
                    apply.Set_VisibleOnPages(pages, document.PageCount);
                    // The appearance is built for the lowest selected page.
                    apply.Set(cert, _settings.SignLook, _settings.CompatibleWithPDFA, document, pages.Min());
                    if (findFreePosition)
                    {
                        MoveToFreePlace(document, signature.WidgetProps, pages, existing);
                    }
                }
                // Close(true) saves into the same stream, overwriting the original file.
                document.Close(true);
            }
            _log.Log("Sign", "Podepsáno \"{0}\"", pdfFile);
        }

        /// <summary>
        /// PAdES-LT: certifikáty, OCSP a CRL podpisů (a časových razítek) do DSS.
        /// </summary>
        public void AddRevocationData(string file, bool canFillForAllTSP, bool shouldBeValid)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
            using (var document = new TElPDFDocument())
            {
                document.Open(fs);
                Check_HasSignature(document);
                // If neither source is enabled, both are used. If only one is enabled, only that
                // one is used. Example: OCSP only gives checkOCSP true and checkCRL false; none
                // gives both true.
                bool checkOCSP = _settings.OcspCrlSettings.Check_OCSP || !_settings.OcspCrlSettings.Check_CRL;
                bool checkCRL = _settings.OcspCrlSettings.Check_CRL || !_settings.OcspCrlSettings.Check_OCSP;
                // Document timestamps are included only when canFillForAllTSP is set.
                foreach (var signature in document.Signatures.Where(x => canFillForAllTSP || !x.IsDocumentTimestamp))
                {
                    var handler = (TElPDFAdvancedPublicKeySecurityHandler)signature.Handler;
                    // complete is false when some revocation data could not be gathered.
                    bool complete = handler.CollectRevocationInfo(document.DSS, checkOCSP, checkCRL);
                    _certLog.Log(handler.GetSignerCertificate().SubjectName.CommonName, complete ? "Data pro ověření doplněna" : "Chybí část dat pro ověření");
                    // Not permanent, so the caller may retry later.
                    if (shouldBeValid && (!complete || !signature.Validate()))
                    {
                        throw new PDFSignException("Podpis \"" + handler.GetSignerCertificate().SubjectName.CommonName + "\" nelze doplnit platnými daty pro ověření.", false);
                    }
                }
                // Reached only when every signature passed; after a throw, Close(true) is never
                // called.
                document.Close(true);
            }
            _log.Log("OcspCrl", "Data pro ověření přidána \"{0}\"", file);
        }

        /// <summary>
        /// Lze doplnit data pro ověření? Všechny podpisy musí mít časové razítko (vlastní, nebo za nimi časové razítko dokumentu)
        /// a poslední razítko musí být starší než minDistance.
        /// </summary>
        public CanFillOcspCRL CanFillRevocationData(string file, DateTime nowUtc, TimeSpan minDistance)
        {
            using (var fs = FileHelper.Get_FileReadOnlyStream(file))
            using (var document = new TElPDFDocument())
            {
                document.Open(fs);
                var handlers = document.Signatures.Select(x => (TElPDFAdvancedPublicKeySecurityHandler)x.Handler).ToArray();
                // Signatures after the last document timestamp must each carry their own
                // timestamp; earlier ones are covered by that document timestamp.
                int lastDtsp = PDFHelpers.GetIndex_LastDTsp(Get_SignatureLayout(document));
                // A document with no signatures counts as missing a timestamp.
                if (handlers.Length == 0 || handlers.Where((x, i) => i > lastDtsp && x.TimestampCount == 0).Any())
                {
                    return CanFillOcspCRL.NotEligible_MissingTSP;
                }
                // Uses the newest timestamp across all signatures, and the comparison is
                // inclusive. Example: last at 10:00 with minDistance 1 h gives TooEarly at 10:30
                // and Eligible at 11:00.
                var lastTsp = handlers.SelectMany(x => x.Timestamps).Max(x => x.Time);
                return lastTsp + minDistance <= nowUtc ? CanFillOcspCRL.Eligible : CanFillOcspCRL.NotEligible_TooEarly;
            }
        }

        /// <summary>
        /// PAdES-LTA: časové razítko dokumentu, předtím (shouldChangeLastTsp) data pro ověření dosavadních podpisů a razítek.
        /// </summary>
        /// <param name="canAddDTSP">Razítko smí dostat i soubor bez podpisu.</param>
        public void AddDocumentTimestampData(string file, bool canAddDTSP, bool shouldChangeLastTsp)
        {
            // Checked before the file is opened, so a missing TSP setting fails permanently
            // without touching the document.
            if (!_settings.TSP_Settings.IncludeTSP || string.IsNullOrEmpty(_settings.TSP_Settings.TSP_Url))
            {
                throw new PDFSignException("Není nastavena služba časových razítek.", true);
            }
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
            using (var document = new TElPDFDocument())
            {
                document.Open(fs);
                if (!canAddDTSP)
                {
                    Check_HasSignature(document);
                }
                // Revocation data for existing signatures goes in before the new timestamp, so the
                // timestamp also covers the DSS. Both OCSP and CRL are always gathered here,
                // unlike in AddRevocationData.
                if (shouldChangeLastTsp)
                {
                    foreach (var signature in document.Signatures.ToArray())
                    {
                        ((TElPDFAdvancedPublicKeySecurityHandler)signature.Handler).CollectRevocationInfo(document.DSS, true, true);
                    }
                }
                // A document timestamp needs no signing certificate, only the TSP client.
                var dtsp = document.get_Signatures(document.AddSignature());
                dtsp.Handler = new TElPDFAdvancedPublicKeySecurityHandler
                {
                    PAdESSignatureType = TSBPAdESSignatureType.pastDocumentTimestamp,
                    TSPClient = Create_TSPClient(),
                };
                document.Close(true);
            }
            _log.Log("DocumentTimestamp", "Časové razítko dokumentu přidáno \"{0}\"", file);
        }

        public eSignatureLayout[] GetSignatureLayout(string file)
        {
            using (var fs = FileHelper.Get_FileReadOnlyStream(file))
            using (var document = new TElPDFDocument())
            {
                document.Open(fs);
                return Get_SignatureLayout(document);
            }
        }

        /// <summary>
        /// The array follows the order of signatures in the file, so the last element is the newest
        /// addition.
        /// </summary>
        static eSignatureLayout[] Get_SignatureLayout(TElPDFDocument document)
        {
            return document.Signatures.Select(x => x.IsDocumentTimestamp ? eSignatureLayout.DocumentTsp : eSignatureLayout.PDFSignature).ToArray();
        }

        /// <summary>
        /// Do kdy lze dokument ověřit: platnost certifikátu posledního časového razítka (bez razítka certifikátu podpisu), minus tolerance.
        /// </summary>
        public DateTime? Get_ValidTo_DateTime(string file, DateTime now, TimeSpan tolerance)
        {
            using (var fs = FileHelper.Get_FileReadOnlyStream(file))
            using (var document = new TElPDFDocument())
            {
                document.Open(fs);
                // Only the last signature or document timestamp decides; an unsigned file gives
                // null.
                var last = document.Signatures.LastOrDefault();
                if (last == null)
                {
                    return null;
                }
                var handler = (TElPDFAdvancedPublicKeySecurityHandler)last.Handler;
                // Uses the last of that entry's timestamps. Without a timestamp, the signer
                // certificate's expiry is used.
                var cert = handler.TimestampCount > 0 ? handler.Timestamps[handler.TimestampCount - 1].Certificate : handler.GetSignerCertificate();
                _log.Log("ValidTo", "{0}: platnost do {1:u} (teď {2:u})", file, cert.ValidTo, now);
                // The result is ValidTo minus the tolerance, e.g. a 30-day tolerance gives a date
                // 30 days before expiry. The now value is only logged.
                return cert.ValidTo - tolerance;
            }
        }

        public void CreatePdfBackup(string originalFile)
        {
            string backup = FileHelper.FindNotExist_FileName(originalFile + ".bak");
            File.Copy(originalFile, backup);
            _log.Log("Backup", "Záloha \"{0}\"", backup);
        }

        void Check_HasSignature(TElPDFDocument document)
        {
            if (document.SignatureCount == 0)
            {
                throw new PDFSignException("Dokument není podepsán.", true);
            }
        }

        TElHTTPTSPClient Create_TSPClient()
        {
            var tsp = _settings.TSP_Settings;
            var client = new TElHTTPTSPClient
            {
                URL = tsp.TSP_Url,
                HashAlgorithm = _TSPHashAlgorithmMap[tsp.TSP_HashAlgorithm],
                TSAPolicy = tsp.TSP_OIDPolicy,
            };
            // Other login types send no credentials.
            if (tsp.LoginType == TSP_Settings.eTSPLoginType.LoginPass)
            {
                client.RequestUserName = tsp.TSP_Login;
                client.RequestPassword = tsp.TSP_Pass;
            }
            else if (tsp.LoginType == TSP_Settings.eTSPLoginType.Certificate)
            {
                client.ClientCertificate = tsp.TSP_LoginCert;
            }
            var proxy = _settings.ProxySettings;
            if (proxy.Enable)
            {
                client.ProxyAddress = proxy.Host;
                client.ProxyPort = proxy.Port;
                // Proxy credentials are sent only in BasicAuth mode.
                if (proxy.AuthMode == ProxySettings.eAuthMode.BasicAuth)
                {
                    client.ProxyUserName = proxy.UserName;
                    client.ProxyPassword = proxy.Password;
                }
            }
            return client;
        }

        /// <summary>
        /// Čísla stránek (od 1), na které patří viditelný podpis.
        /// </summary>
        static HashSet<int> Get_Pages(SignLook_Page pages, int totalPages)
        {
            // Page numbers are 1-based. Example: first, last and custom "2,50" on a 10-page file
            // give {1, 10, 2}; 50 is dropped and duplicates collapse.
            var result = new HashSet<int>();
            if (pages.FirstPage)
            {
                result.Add(1);
            }
            if (pages.LastPage)
            {
                result.Add(totalPages);
            }
            if (pages.CustomPages)
            {
                // A null parse result is treated as no custom pages.
                foreach (int p in PdfPageNumbersParser.Parse(pages.CustomPageValues) ?? [])
                {
                    if (p <= totalPages)
                    {
                        result.Add(p);
                    }
                }
            }
            // Falls back to page 1, so the set is never empty.
            if (result.Count == 0)
            {
                result.Add(1);
            }
            return result;
        }

        /// <summary>
        /// Posune podpis dolů (na otočené stránce ve směru čtení) na první místo, kde nepřekrývá dřívější podpisy.
        /// </summary>
        void MoveToFreePlace(TElPDFDocument document, TElPDFSignatureWidgetProps props, HashSet<int> pages, TElPDFSignature[] existing)
        {
            // Page indices here are 0-based while pages holds 1-based numbers, hence pages.Min() -
            // 1 below.
            var pageInfos = Enumerable.Range(0, document.PageCount).Select(i =>
            {
                var vps = Others.GetVisiblePageSize(document.get_PageInfos(i));
                return new PageInfo { Number = i, WidthReal = vps.pageCropDimension.Width, HeightReal = vps.pageCropDimension.Height, PageOffset = vps.pageOffset };
            }).ToArray();
            // Only widgets with a four-value rect and positive width count, which skips invisible
            // signatures. The rect [x1, y1, x2, y2] becomes an offset plus a size.
            var visibleParts = existing.Where(x => x.WidgetRect.Length == 4 && x.WidgetRect[2] > x.WidgetRect[0])
                .Select(x => (new VisibleRectangleD(x.WidgetRect[0], x.WidgetRect[1], x.WidgetRect[2] - x.WidgetRect[0], x.WidgetRect[3] - x.WidgetRect[1]), new[] { x.WidgetPage }))
                .ToList();
            // Rotation is taken from the first selected page only.
            int rotation = document.get_PageInfos(pages.Min() - 1).Rotate;
            // At 90° or 270°, width and height are swapped so the area matches the page as
            // displayed.
            bool swap = rotation == 90 || rotation == 270;
            var sigArea = new Area_TD(props.OffsetXReal, props.OffsetYReal, swap ? props.HeightReal : props.WidthReal, swap ? props.WidthReal : props.HeightReal);
            // od spodniho rohu se volne misto hleda nahoru, od horniho dolu
            var corner = _settings.SignLook.Position.PositionRelativeTo;
            var direction = corner == SignLook_Position.RelativeCorner.LeftBottom || corner == SignLook_Position.RelativeCorner.RightBottom
                ? SignaturePositionCalculatorD.Direction.Up : SignaturePositionCalculatorD.Direction.Down;
            var newPosition = new SignaturePositionMaker().ComputeNewSignPosition(sigArea, rotation, pages, (pageInfos, visibleParts), direction);
            // Null means no free place was found, and the signature keeps its configured position.
            if (newPosition != null)
            {
                props.OffsetXReal = newPosition.Value.OffsetX;
                props.OffsetYReal = newPosition.Value.OffsetY;
            }
        }
    }
}
