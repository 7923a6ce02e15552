using nsoftware.SecureBlackbox;
using RENBERA.Signing.Enums.PDFVerifier;
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Tools.CertTypeDetector;
using RENBERA.Signing.Validation.Pades.VO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RENBERA.Signing.Validation.Pades
{
    public class PadesValidatorNewSettings
    {
        public RENBERA.Signing.Sign.Common.Settings.ProxySettings ProxySettings = new RENBERA.Signing.Sign.Common.Settings.ProxySettings();
    }

    /// <summary>
    /// Výsledky ověření jednoho souboru; Dispose uvolní certifikáty výsledků.
    /// </summary>
    public class ValidationResults : IDisposable
    {
        public enum ResultState
        {
            OK,
            /// <summary>
            /// Soubor obsahuje časové razítko dokumentu (PAdES-LTA).
            /// </summary>
            HasDocumentTimestamp,
            NotSupported_Document_Sign,
        }

        public ResultState GlobalResultState;
        public ValidationResultVO[] ValidResults;

        public void Dispose()
        {
            foreach (var result in ValidResults)
            {
                result.SigningCertNew?.Dispose();
                result.TSPCertNew?.Dispose();
            }
        }
    }

    /// <summary>
    /// Ověření podpisů PDF novým API (PDFVerifier).
    /// </summary>
    public class PadesValidatorNew
    {
        public class ValidationProgress
        {
            public int index;
            public int total;
            public Certificate sigCert;
        }

        static readonly (ChainValidationDetails Details, ChainValidationReasons Reason)[] _ReasonsMap =
        {
            (ChainValidationDetails.cvrUnknownCA | ChainValidationDetails.cvrCAUnauthorized, ChainValidationReasons.UntrustedRoot),
            (ChainValidationDetails.cvrNotYetValid | ChainValidationDetails.cvrExpired, ChainValidationReasons.NotTimeValid),
            (ChainValidationDetails.cvrInvalidSignature, ChainValidationReasons.InvalidSignature),
            (ChainValidationDetails.cvrCRLNotVerified | ChainValidationDetails.cvrOCSPNotVerified, ChainValidationReasons.RevocationUnknown),
            (ChainValidationDetails.cvrBadData, ChainValidationReasons.Other),
        };

        readonly PadesValidatorNewSettings _settings;

        public PadesValidatorNew(PadesValidatorNewSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Ověří všechny podpisy a časová razítka dokumentu.
        /// </summary>
        /// <param name="detachedFile">U PDF se nepoužívá.</param>
        /// <param name="progress">Před ověřením každého podpisu.</param>
        public ValidationResults Validate(string file, string detachedFile, ValidateSettingsVO settings, Action<ValidationProgress> progress)
        {
            using (var verifier = new PDFVerifier())
            {
                verifier.InputFile = file;
                ProxyConfiguration.SetProxy(verifier.Proxy, _settings.ProxySettings);
                // certifikáty z nastavení, kterým se při ověření řetězce důvěřuje (jako PadesValidator)
                foreach (var cert in settings.TrustedCerts.Certificates)
                {
                    using (var der = new MemoryStream())
                    {
                        cert.SaveToStream(der);
                        verifier.TrustedCertificates.Add(new Certificate(der.ToArray()));
                    }
                }
                verifier.OnSignatureFound += (sender, e) => progress?.Invoke(new ValidationProgress
                {
                    index = e.Index,
                    total = verifier.Signatures.Count,
                    sigCert = verifier.Signatures[e.Index].SigningCertificate,
                });
                verifier.Verify();

                return new ValidationResults
                {
                    GlobalResultState = verifier.Signatures.Any(x => x.SignatureType == PDFSignatureTypes.pstDocumentTimestamp)
                        ? ValidationResults.ResultState.HasDocumentTimestamp
                        : ValidationResults.ResultState.OK,
                    ValidResults = verifier.Signatures.Select(Create_ValidationResult).ToArray(),
                };
            }
        }

        ValidationResultVO Create_ValidationResult(PDFSignature signature)
        {
            bool hasTSP = signature.TimestampCertificate != null;
            return new ValidationResultVO
            {
                // jako PadesValidator: platnost podpisu (a jeho razítek), řetězce jsou v CertValidResultsNew
                IsValid = signature.SignatureValidationResult == SignatureValidities.svtValid,
                SigningCertNew = signature.SigningCertificate,
                TSPCertNew = signature.TimestampCertificate,
                HasTSP = hasTSP,
                SignedTime = hasTSP ? signature.ValidatedSigningTime : signature.ClaimedSigningTime,
                IsSignedTimeFromPC = !hasTSP,
                SignKeyAlgorithm = signature.KeyAlgorithm,
                SignKeyAlgorithmSize = signature.KeyBits,
                SignatureHash = signature.HashAlgorithm,
                SignatureTypeNew = signature.SignatureType,
                SignatureLevelNew = signature.Level,
                CertValidResultsNew = signature.Chains.Select(x => new CertValidResultNewVO
                {
                    CertSubjectRDN = x.Certificate.SubjectRDN,
                    Validity = signature.SignatureValidationResult,
                    ChainValidity = x.ChainValidationResult,
                    ChainValidityReasons = Get_ChainValidityReasons(x),
                    IsQualified = DetectEUCertQualified.IsQualified(x.Certificate, _settings.ProxySettings).ok,
                    ValidationLog = x.ValidationLog,
                }).ToArray(),
            };
        }

        static ChainValidationReasons[] Get_ChainValidityReasons(PDFChainValidation chain)
        {
            var reasons = new List<ChainValidationReasons>();
            if (chain.RevokedByCRL)
            {
                reasons.Add(ChainValidationReasons.RevokedCert_Clr);
            }
            if (chain.RevokedByOCSP)
            {
                reasons.Add(ChainValidationReasons.RevokedCert_Ocsp);
            }
            reasons.AddRange(_ReasonsMap.Where(x => (chain.ChainValidationDetails & x.Details) != 0).Select(x => x.Reason));
            return reasons.ToArray();
        }
    }
}
