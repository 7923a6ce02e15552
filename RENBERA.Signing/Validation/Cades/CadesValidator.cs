using RENBERA.Shared.Helpers;
using RENBERA.Signing.Tools;
using RENBERA.Signing.Validation.Cades.VO;
using SBCAdES;
using SBCMS;
using SBCertValidator;
using SBX509;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.Signing.Validation.Cades
{
    /// <summary>
    /// Ověření CAdES podpisů souboru (.p7s/.p7m), u odděleného podpisu s podepsanými daty.
    /// </summary>
    public class CadesValidator
    {
        private ValidateSettingsVO _settings;
        /// <summary>
        /// Set for each signature and filled by Processor_OnCertValidatorFinished through this
        /// field, so one instance must not run two Validate calls at once.
        /// </summary>
        private ValidationResultVO _current;

        public ValidationResultVO[] Validate(string cadesFile, string detachedFile, ValidateSettingsVO settings)
        {
            _settings = settings;
            var results = new List<ValidationResultVO>();

            // With no detached file, Stream.Null is passed, so the signed content has to come from
            // the message itself.
            using (Stream cades = File.OpenRead(cadesFile))
            using (Stream data = string.IsNullOrEmpty(detachedFile) ? Stream.Null : File.OpenRead(detachedFile))
            {
                var msg = new TElSignedCMSMessage() { UseImplicitContent = true };
                msg.Open(cades, data, 0, 0);

                for (int i = 0; i < msg.SignatureCount; i++)
                {
                    _current = new ValidationResultVO();
                    TElCMSSignature signature = msg.get_Signatures(i);
                    using (var proc = new TElCAdESSignatureProcessor(signature))
                    {
                        // Both handlers must be attached before Validate, which raises them for
                        // each certificate it checks.
                        proc.OnCertValidatorPrepared += Processor_OnCertValidatorPrepared;
                        proc.OnCertValidatorFinished += Processor_OnCertValidatorFinished;
                        _current.ValidState = proc.Validate();
                    }
                    _current.SigningCert = signature.FindSigningCertificate();
                    results.Add(_current);
                }
                msg.Close();
            }
            return results.ToArray();
        }

        private void Processor_OnCertValidatorPrepared(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert)
        {
            // Revocation is looked up by both OCSP and CRL, but it is not mandatory.
            CertValidator.InitializeWinStorages();
            CertValidator.IgnoreSystemTrust = false;
            CertValidator.UseSystemStorages = true;
            CertValidator.CheckOCSP = true;
            CertValidator.CheckCRL = true;
            CertValidator.MandatoryRevocationCheck = false;
            // With null settings or no TrustedCerts, only the system stores are trusted.
            if (_settings?.TrustedCerts != null)
            {
                CertValidator.AddTrustedCertificates(_settings.TrustedCerts);
            }
            // A new logger for each validator keeps each ValidationLog limited to its own
            // certificate.
            CertValidator.Logger = new TElX509CertificateValidatorLogger();
        }

        private void Processor_OnCertValidatorFinished(object sender, TElX509CertificateValidator certValidator, TElX509Certificate cert, TSBCertificateValidity validity, int reason)
        {
            _current.CertValidResults.Add(new CertValidResultVO()
            {
                Cert = cert,
                Validity = validity,
                Reasons = EnumHelper.GetReasons<Enums.TElX509CertificateValidator.ValidationReasons>(reason),
                ValidationLog = CertValidationHelper.GetLoggerString(certValidator.Logger),
            });
        }
    }
}
