// Stand-in for SecureBlackbox (not available here): old-API CAdES processor (SBCAdES) - validates a signature of an opened
// TElSignedCMSMessage (SignedCms + Rfc3161TimestampToken, chain via TElX509CertificateValidator) and upgrades it with
// CAdES-X-L validation values (certificate-values, revocation-values from OCSP/CRL).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using nsoftware.SecureBlackbox;
using SBCMS;
using SBCertValidator;
using SBX509;

namespace SBCAdES
{
    public enum TSBCAdESSignatureType
    {
        cstSignature,
        cstCountersignature,
    }

    public enum TSBCAdESSignatureValidity
    {
        Valid = 0,
        SignatureCorrupted,
        SignerNotFound,
        ChainValidationFailed,
    }

    public delegate void TSBCAdESCertValidatorPreparedEvent(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert);
    public delegate void TSBCAdESCertValidatorFinishedEvent(object Sender, TElX509CertificateValidator CertValidator, TElX509Certificate Cert, TSBCertificateValidity Validity, int Reason);
    public delegate void TSBCAdESSignatureValidationResultEvent(object Sender, TElCMSSignature Signature, TSBCAdESSignatureType SignatureType, bool LastSigInList, bool SignatureValid, TSBCertificateValidity ChainValidity, int ChainReason);
    public delegate void TSBCAdESTimestampValidationResultEvent(object Sender, TElCMSTimestamp Timestamp, bool LastTimestampInList, bool SignatureValid, TSBCertificateValidity ChainValidity, int ChainReason);
    public delegate void TSBCAdESSignatureValidationStartEvent(object Sender, TElCMSSignature Signature, TSBCAdESSignatureType SignatureType, bool LastSigInList, ref bool ValidateSignature);

    public class TElCAdESSignatureProcessor : IDisposable
    {
        private readonly TElCMSSignature _signature;

        public bool AllowPartialValidationInfo { get; set; }
        public bool IgnoreChainValidationErrors { get; set; }
        public bool PerformRevocationCheck { get; set; }
        public bool DeepCountersignatureValidation { get; set; }
        public bool DeepTimestampValidation { get; set; }
        public bool ForceCompleteChainValidation { get; set; }
        /// <summary>Bity chybějících prvků CAdES po poslední aktualizaci (0 = vše v pořádku).</summary>
        public int CompatibilityErrors { get; private set; }

        public event TSBCAdESCertValidatorPreparedEvent OnCertValidatorPrepared;
        public event TSBCAdESCertValidatorFinishedEvent OnCertValidatorFinished;
        public event TSBCAdESSignatureValidationResultEvent OnSignatureValidationResult;
        public event TSBCAdESTimestampValidationResultEvent OnTimestampValidationResult;
        public event TSBCAdESSignatureValidationStartEvent OnSignatureValidationStart;

        public TElCAdESSignatureProcessor()
        {
        }

        public TElCAdESSignatureProcessor(TElCMSSignature signature)
        {
            _signature = signature;
        }

        private TElX509CertificateValidator PrepareValidator(TElX509Certificate cert)
        {
            var validator = new TElX509CertificateValidator();
            OnCertValidatorPrepared?.Invoke(this, ref validator, cert);
            return validator;
        }

        /// <summary>Doplní do podpisu certifikáty a revokační data (podpis i jeho razítka); při chybě výjimka.</summary>
        public void UpdateValidationInformation()
        {
            SignerInfo info = _signature.Info();
            TElX509CertificateValidator validator = PrepareValidator(_signature.FindSigningCertificate());
            CompatibilityErrors = 0;
            CmsTools.AddValidationValues(_signature.Message.Cms, info, AllowPartialValidationInfo, (cert, issuer, ok) =>
            {
                if (!ok)
                    CompatibilityErrors |= 512;
                OnCertValidatorFinished?.Invoke(this, validator, new TElX509Certificate(cert), ok ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvChainUnvalidated, 0);
            });
        }

        /// <summary>Ověří podpis (hash a podpisová hodnota), jeho razítka a řetězec certifikátu podepisujícího.</summary>
        public TSBCAdESSignatureValidity Validate()
        {
            bool doValidate = true;
            OnSignatureValidationStart?.Invoke(this, _signature, TSBCAdESSignatureType.cstSignature, true, ref doValidate);
            SignerInfo info = _signature.Info();
            TElX509Certificate cert = _signature.FindSigningCertificate();
            if (cert == null)
            {
                _signature.LastValidationResult = TSBCMSAdvancedSignatureValidity.casvSignerNotFound;
                return TSBCAdESSignatureValidity.SignerNotFound;
            }

            bool valid = true;
            try
            {
                info.CheckSignature(true);
            }
            catch (CryptographicException)
            {
                valid = false;
            }

            var tokens = CmsTools.GetTimestamps(info).ToList();
            for (int i = 0; i < tokens.Count; i++)
            {
                bool tsValid = CmsTools.TimestampMatches(tokens[i], info);
                valid &= tsValid;
                OnTimestampValidationResult?.Invoke(this, new TElCMSTimestamp(tokens[i]), i == tokens.Count - 1, tsValid,
                    tsValid ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid, 0);
            }

            TElX509CertificateValidator validator = PrepareValidator(cert);
            TSBCertificateValidity validity = TSBCertificateValidity.cvOk;
            int reason = 0;
            validator.Validate(cert, ref validity, ref reason);
            OnCertValidatorFinished?.Invoke(this, validator, cert, validity, reason);

            _signature.LastValidationResult = valid ? TSBCMSAdvancedSignatureValidity.casvValid : TSBCMSAdvancedSignatureValidity.casvSignatureCorrupted;
            _signature.LastValidatorValidity = validity;
            OnSignatureValidationResult?.Invoke(this, _signature, TSBCAdESSignatureType.cstSignature, true, valid, validity, reason);

            if (!valid)
                return TSBCAdESSignatureValidity.SignatureCorrupted;
            return validity == TSBCertificateValidity.cvOk || IgnoreChainValidationErrors ? TSBCAdESSignatureValidity.Valid : TSBCAdESSignatureValidity.ChainValidationFailed;
        }

        public void Dispose()
        {
        }
    }
}
