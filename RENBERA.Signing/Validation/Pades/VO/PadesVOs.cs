using System;
using System.Collections.Generic;
using nsoftware.SecureBlackbox;
using RENBERA.Signing.Enums.PDFVerifier;
using SBCustomCertStorage;
using SBX509;

namespace RENBERA.Signing.Validation.Pades.VO
{
    /// <summary>
    /// A new instance trusts nothing extra beyond what is added to this empty storage.
    /// </summary>
    public class ValidateSettingsVO
    {
        /// <summary>
        /// Certifikáty, kterým se při ověření řetězce důvěřuje.
        /// </summary>
        public TElCustomCertStorage TrustedCerts = new TElMemoryCertStorage();
    }

    /// <summary>
    /// Výsledek ověření jednoho podpisu.
    /// </summary>
    public class ValidationResultVO
    {
        public bool IsValid;
        /// <summary>
        /// Filled only by PadesValidator. PadesValidatorNew fills SigningCertNew instead, and each
        /// leaves the other null.
        /// </summary>
        public TElX509Certificate SigningCert;
        public CertValidResultVO[] CertValidResults;

        // nové API (PadesValidatorNew)
        public Certificate SigningCertNew;
        public CertValidResultNewVO[] CertValidResultsNew;
        /// <summary>
        /// Čas podpisu (UTC): z časového razítka, bez něj z počítače podepisujícího.
        /// </summary>
        public DateTime SignedTime;
        /// <summary>
        /// True when there is no timestamp; SignedTime is then the claimed time.
        /// </summary>
        public bool IsSignedTimeFromPC;
        public bool HasTSP;
        public Certificate TSPCertNew;
        public string SignKeyAlgorithm;
        public int SignKeyAlgorithmSize;
        public string SignatureHash;
        public PDFSignatureTypes SignatureTypeNew;
        public PAdESSignatureLevels SignatureLevelNew;
    }

    /// <summary>
    /// Výsledek ověření řetězce jednoho certifikátu (nové API): [0] podepisující, pak časová razítka.
    /// </summary>
    public class CertValidResultNewVO
    {
        public string CertSubjectRDN;
        /// <summary>
        /// Platnost podpisu (s jeho razítky), ke kterému řetězec patří.
        /// </summary>
        public SignatureValidities Validity;
        public ChainValidities ChainValidity;
        public IEnumerable<ChainValidationReasons> ChainValidityReasons;
        public bool IsQualified;
        public string ValidationLog;
    }

    /// <summary>
    /// Výsledek ověření jednoho certifikátu řetězce.
    /// </summary>
    public class CertValidResultVO
    {
        public string ValidationLog;
        public TSBCertificateValidity Validity;
        /// <summary>
        /// The raw reason bits. Reasons holds the same value decoded into enum members.
        /// </summary>
        public int ReasonCode;
        public IEnumerable<RENBERA.Signing.Enums.TElX509CertificateValidator.ValidationReasons> Reasons;
        public TName CertSubject;
        public TElRelativeDistinguishedName CertSubjectRDN;
    }
}
