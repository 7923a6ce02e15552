// Stand-in for SecureBlackbox (not available here): old-API PAdES security handler (SBPAdES) - CMS (ETSI.CAdES.detached)
// over the byte range with System.Security.Cryptography.Pkcs, signature and document time-stamps (RFC 3161), signature and
// chain checks (SBCertValidator) and the validation data (certificates, OCSP, CRL) for the DSS.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using nsoftware.SecureBlackbox;
using SBCertValidator;
using SBCMS;
using SBCustomCertStorage;
using SBPDF;
using SBX509;

namespace SBPDFSecurity
{
    public class TElPDFSecurityHandler
    {
    }

    public partial class TElPDFPublicKeySecurityHandler : TElPDFSecurityHandler
    {
    }
}

namespace SBPAdES
{
    public enum TSBPAdESSignatureType { pastBasic, pastEnhanced, pastDocumentTimestamp }

    public delegate void TSBPDFCertValidatorPreparedEvent(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert);
    public delegate void TSBPDFCertValidatorFinishedEvent(object Sender, TElX509CertificateValidator CertValidator, TElX509Certificate Cert, TSBCertificateValidity Validity, int Reason);

    public class TElPDFTimestampInfo
    {
        public DateTime Time { get; internal set; }
        public TElX509Certificate Certificate { get; internal set; }
    }

    public class TElPDFAdvancedPublicKeySecurityHandler : SBPDFSecurity.TElPDFPublicKeySecurityHandler
    {
        public const int SB_ALGORITHM_DGST_SHA1 = 0x7101;
        public const int SB_ALGORITHM_DGST_SHA256 = 0x7104;
        public const int SB_ALGORITHM_DGST_SHA384 = 0x7105;
        public const int SB_ALGORITHM_DGST_SHA512 = 0x7106;

        private byte[] _contents;
        private byte[] _signedData;
        private bool _isDocumentTimestamp;
        private TElPDFDocument _document;
        private readonly List<TElPDFTimestampInfo> _timestamps = new List<TElPDFTimestampInfo>();

        // --- podepisování ---
        /// <summary>Úložiště s podpisovým certifikátem (první certifikát, se soukromým klíčem).</summary>
        public TElCustomCertStorage CertStorage { get; set; }
        public int HashAlgorithm { get; set; } = SB_ALGORITHM_DGST_SHA256;
        /// <summary>RSASSA-PSS místo PKCS#1 v1.5.</summary>
        public bool RSAPSS { get; set; }
        public TSBPAdESSignatureType PAdESSignatureType { get; set; } = TSBPAdESSignatureType.pastEnhanced;
        public SBHTTPTSPClient.TElHTTPTSPClient TSPClient { get; set; }

        // --- ověřování ---
        public bool ForceCompleteChainValidation { get; set; }
        public bool DeepValidation { get; set; }
        /// <summary>
        /// Never read in this stub, so no revocation data is gathered while signing; in
        /// SecureBlackbox this switch makes the handler collect it automatically.
        /// </summary>
        public bool AutoCollectRevocationInfo { get; set; }
        public bool IgnoreTimestampFailure { get; set; }
        public DateTime ValidationMoment { get; set; } = DateTime.UtcNow;
        public event TSBPDFCertValidatorPreparedEvent OnCertValidatorPrepared;
        public event TSBPDFCertValidatorFinishedEvent OnCertValidatorFinished;

        public TElSignedCMSMessage CMS { get; private set; }
        public int TimestampCount { get { return _timestamps.Count; } }
        public IReadOnlyList<TElPDFTimestampInfo> Timestamps { get { return _timestamps; } }

        internal void Load(byte[] contents, byte[] signedData, bool isDocumentTimestamp, TElPDFDocument document)
        {
            _contents = contents;
            _signedData = signedData;
            _isDocumentTimestamp = isDocumentTimestamp;
            _document = document;
            try
            {
                var cms = new SignedCms(new ContentInfo(signedData), true);
                cms.Decode(contents);
                CMS = new TElSignedCMSMessage { Cms = cms };
                if (isDocumentTimestamp)
                {
                    _timestamps.Add(ToTimestampInfo(cms));
                }
                else
                {
                    foreach (SignedCms ts in CmsTools.GetTimestamps(cms.SignerInfos[0]))
                        _timestamps.Add(ToTimestampInfo(ts));
                }
            }
            catch (CryptographicException)
            {
                CMS = null;
            }
        }

        private static TElPDFTimestampInfo ToTimestampInfo(SignedCms ts)
        {
            Rfc3161TimestampToken.TryDecode(ts.Encode(), out Rfc3161TimestampToken token, out _);
            return new TElPDFTimestampInfo { Time = token.TokenInfo.Timestamp.UtcDateTime, Certificate = new TElX509Certificate(ts.SignerInfos[0].Certificate) };
        }

        public TElX509Certificate GetSignerCertificate()
        {
            X509Certificate2 cert = CMS?.Cms.SignerInfos[0].Certificate;
            return cert == null ? null : new TElX509Certificate(cert);
        }

        /// <summary>Podpis (resp. razítko) sedí na podepsaná data; při ForceCompleteChainValidation se ověří i řetězce.</summary>
        internal bool ValidateSignature()
        {
            if (CMS == null)
                return false;
            bool valid;
            try
            {
                if (_isDocumentTimestamp)
                {
                    Rfc3161TimestampToken.TryDecode(_contents, out Rfc3161TimestampToken token, out _);
                    valid = token.VerifySignatureForData(_signedData, out _);
                }
                else
                {
                    CMS.Cms.CheckSignature(true);
                    valid = CheckTimestamps();
                }
            }
            catch (CryptographicException)
            {
                valid = false;
            }
            if (ForceCompleteChainValidation)
            {
                ValidateChain(GetSignerCertificate());
                foreach (TElPDFTimestampInfo ts in _isDocumentTimestamp ? new List<TElPDFTimestampInfo>() : _timestamps)
                    ValidateChain(ts.Certificate);
            }
            return valid;
        }

        private bool CheckTimestamps()
        {
            foreach (SignedCms ts in CmsTools.GetTimestamps(CMS.Cms.SignerInfos[0]))
            {
                if (!CmsTools.TimestampMatches(ts, CMS.Cms.SignerInfos[0]) && !IgnoreTimestampFailure)
                    return false;
            }
            return true;
        }

        /// <summary>Ověří řetězec certifikátu; data pro ověření dokumentu (DSS) jsou validátoru k dispozici.</summary>
        internal void ValidateChain(TElX509Certificate cert)
        {
            var validator = new TElX509CertificateValidator();
            OnCertValidatorPrepared?.Invoke(this, ref validator, cert);
            validator.ValidationMoment = ValidationMoment;
            validator._extra.AddRange(CMS.Cms.Certificates);
            foreach (byte[] c in _document?.DSS.Certificates ?? new List<byte[]>())
                validator._extra.Add(X509CertificateLoader.LoadCertificate(c));
            TSBCertificateValidity validity = TSBCertificateValidity.cvOk;
            int reason = 0;
            validator.Validate(cert, ref validity, ref reason);
            OnCertValidatorFinished?.Invoke(this, validator, cert, validity, reason);
        }

        /// <summary>
        /// Data pro ověření podpisu a jeho razítek (řetězce, OCSP, CRL) do DSS dokumentu. Vrací false, když některé chybí.
        /// </summary>
        public bool CollectRevocationInfo(TElPDFDSS dss, bool checkOCSP, bool checkCRL)
        {
            bool complete = true;
            var certs = new List<TElX509Certificate> { GetSignerCertificate() };
            certs.AddRange(_timestamps.Select(x => x.Certificate));
            foreach (TElX509Certificate cert in certs)
            {
                var validator = new TElX509CertificateValidator { CheckOCSP = checkOCSP, CheckCRL = checkCRL, MandatoryRevocationCheck = true, IgnoreSystemTrust = true };
                validator._extra.AddRange(CMS.Cms.Certificates);
                TSBCertificateValidity validity = TSBCertificateValidity.cvOk;
                int reason = 0;
                validator.Validate(cert, ref validity, ref reason);
                complete &= (reason & (int)(TSBCertificateValidityReason.vrOCSPNotVerified | TSBCertificateValidityReason.vrCRLNotVerified)) == 0;
                dss.Certificates.AddRange(validator.UsedCertificates.Select(x => x.RawData));
                dss.OCSPResponses.AddRange(validator.UsedOCSPResponses);
                dss.CRLs.AddRange(validator.UsedCRLs);
            }
            return complete;
        }

        /// <summary>Obsah /Contents: CMS (ETSI.CAdES.detached), nebo token časového razítka dokumentu.</summary>
        internal byte[] CreateContents(byte[] rangeData, bool documentTimestamp)
        {
            if (documentTimestamp)
                return TSPClient.Timestamp(rangeData).AsSignedCms().Encode();

            X509Certificate2 cert = CertStorage.Certificates[0].X509;
            CmsSigner signer = CmsTools.CreateSigner(cert, HashName(HashAlgorithm), null);
            if (RSAPSS && cert.GetRSAPublicKey() != null)
                signer.SignaturePadding = RSASignaturePadding.Pss;
            var cms = new SignedCms(new ContentInfo(rangeData), true);
            cms.ComputeSignature(signer, true);
            if (TSPClient != null)
                CmsTools.AddSignatureTimestamp(cms.SignerInfos[0], TSPClient.Timestamp);
            return cms.Encode();
        }

        internal static string HashName(int algorithm)
        {
            return algorithm switch
            {
                SB_ALGORITHM_DGST_SHA1 => "SHA1",
                SB_ALGORITHM_DGST_SHA384 => "SHA384",
                SB_ALGORITHM_DGST_SHA512 => "SHA512",
                _ => "SHA256",
            };
        }
    }
}
