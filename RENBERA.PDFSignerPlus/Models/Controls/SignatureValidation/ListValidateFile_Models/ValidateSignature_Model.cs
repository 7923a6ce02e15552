using System;

namespace RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models
{
    /// <summary>
    /// Výsledek ověření jednoho podpisu souboru
    /// </summary>
    public class ValidateSignature_Model
    {
        public enum eValidationResult
        {
            CantDeternine,
            Valid,
            Invalid
        }

        public enum eSignatureType
        {
            Unknow,
            Pades,
            PadesT,
            PadesLT,
            PadesLegacy,
            DocumentTimestamp
        }

        /// <summary>
        /// A new Guid per instance. It identifies this result object, not the signature itself.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public eValidationResult ValidationResult { get; set; }
        public eSignatureType SignatureType { get; set; }
        public string SignatureName { get; set; }
        public bool Pseudonym { get; set; }
        public byte[] SignCertRawPem { get; set; }
        public string SignCertSubject { get; set; }
        public DateTime SigValidFrom { get; set; }
        public DateTime SigValidTo { get; set; }
        public DateTime SignatureTime { get; set; }
        public bool SignatureTimeIsfromPC { get; set; }
        public bool HasTSP { get; set; }
        public string TSPCN { get; set; }
        public string ValidationLog { get; set; }
        public string KeyType { get; set; }
        public int KeyTypeSize { get; set; }
        public string TypeHashDocument { get; set; }
        public bool ClrOrOcspWasRewoked { get; set; }
        /// <summary>
        /// Get-only, so it is never null. Its flags are filled in place.
        /// </summary>
        public SignCert_Properties SignCert_Properties { get; } = new SignCert_Properties();

        /// <summary>
        /// Leaves ValidationResult at CantDeternine, the enum's zero value, and all dates at
        /// DateTime.MinValue.
        /// </summary>
        public ValidateSignature_Model()
        { }

        /// <summary>
        /// Podpis s výsledkem platný / neplatný a názvem
        /// </summary>
        public ValidateSignature_Model(bool valid, string signatureName)
        {
            // This constructor never yields CantDeternine; the result is only Valid or Invalid.
            ValidationResult = valid ? eValidationResult.Valid : eValidationResult.Invalid;
            SignatureName = signatureName;
        }

        /// <summary>
        /// Runs the setter on this instance and returns it for chaining.
        /// </summary>
        public ValidateSignature_Model Set(Action<ValidateSignature_Model> set)
        {
            set(this);
            return this;
        }
    }
}
