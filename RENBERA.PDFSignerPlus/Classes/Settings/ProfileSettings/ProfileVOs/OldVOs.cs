using Newtonsoft.Json;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    /// <summary>
    /// Profile in the old format. ProfileId, Name and SignSettings are Required.Always, so JSON
    /// that lacks any of them, or holds null for them, fails to deserialize.
    /// </summary>
    public class ProfileOldVO
    {
        /// <summary>
        /// Id profilu
        /// </summary>
        [JsonProperty(PropertyName = "ProfileId", Required = Required.Always)]
        public Guid ProfileId { get; set; }

        /// <summary>
        /// Pojmenování profilu
        /// </summary>
        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Nastavení parametrů podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignSettings", Required = Required.Always)]
        public SignSettingsVO SignSettings { get; set; }

        public ProfileOldVO()
        {
            // Created up front because Fill_From writes into the existing SignSettings instead of
            // replacing it.
            this.SignSettings = new SignSettingsVO();
        }

        /// <summary>
        /// Provede deep copy
        /// </summary>
        /// <returns></returns>
        public ProfileOldVO Clone()
        {
            return new ProfileOldVO()
            {
                Name = this.Name,
                ProfileId = this.ProfileId,
                SignSettings = SignSettings.Clone()
            };
        }

        /// <summary>
        /// Převezme obsah z parametru.
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(ProfileOldVO data)
        {
            // ProfileId is not taken over, so the target keeps its identity. Clone gives a copy
            // that includes the id.
            this.Name = data.Name;
            this.SignSettings.Fill_From(data.SignSettings);
        }
    }

    /// <summary>
    /// Signing options of an old-format profile. Keys missing from JSON keep the constructor
    /// defaults, except the four Required.Always ones, whose absence fails deserialization.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// Nastavení TSP serveru
        /// </summary>
        [JsonProperty(PropertyName = "TSP_Settings", Required = Required.Always)]
        public TSP_Settings TSP_Settings { get; set; }

        /// <summary>
        /// Nastavení vzhledu podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignLook", Required = Required.Always)]
        public SignLook SignLook { get; set; }

        /// <summary>
        /// Nastavení zabezpečení PDF formátu
        /// </summary>
        [JsonProperty(PropertyName = "EncryptFile", Required = Required.Always)]
        public EncryptFile EncryptFile { get; set; }

        /// <summary>
        /// Zapne vytvoření zalohowací kopie dokumentu před provedením jeho podpisu.
        /// </summary>
        [JsonProperty(PropertyName = "CreateBackupBeforeSign", Required = Required.Always)]
        public bool CreateBackupBeforeSign { get; set; }

        /// <summary>
        /// Znemožní provedení dalších změn ve formulářových polích pdf dokumentů.
        /// </summary>
        [JsonProperty(PropertyName = "LockFormFields")]
        public bool LockFormFields { get; set; }

        /// <summary>
        /// Hash algoritmus pro vytvoření podpisu
        /// </summary>
        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Naposledy použitý důvod podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignReason")]
        public string SignReason { get; set; }

        /// <summary>
        /// Naposledy použité místo podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignLocation")]
        public string SignLocation { get; set; }

        /// <summary>
        /// Umožnuje potlačit konverzi formátu dokumentu ve formátu DOC nebo DOCX na formát PDF před podepsáním.
        /// Pak dojde k podpisu dokumentu v jeho originální podobě (DOC, DOCX).
        /// </summary>
        [JsonProperty(PropertyName = "EnableConversionDocToPdf_BeforeSign")]
        public bool EnableConversionDocToPdf_BeforeSign { get; set; }

        /// <summary>
        /// Umožnuje definovat formát dokumnentu, na který se konvertuje DOC / DOCX dokument.
        /// Toto nastavení je bráno v úvahu pouze pokud EnableConversionPdfToPdfa_BeforeSign = true
        /// </summary>
        [JsonProperty(PropertyName = "ConversionPdfType")]
        public eConversionPdfType ConversionPdfType { get; set; }

        /// <summary>
        /// Umožnuje potlačit konverzi formátu dokumentu PDF na formát PDF/A před podepsáním.
        /// </summary>
        [JsonProperty(PropertyName = "EnableConversionPdfToPdf_BeforeSign")]
        public bool EnableConversionPdfToPdf_BeforeSign { get; set; }

        /// <summary>
        /// Umožnuje definovat formát dokumnentu, na který se konvertuje dokument PDF.
        /// Toto nastavení je bráno v úvahu pouze pokud EnableConversionPdfToPdfa_BeforeSign = true
        /// </summary>
        [JsonProperty(PropertyName = "ConversionPdfToPdfType")]
        public eConversionPdfToPdfType ConversionPdfToPdfType { get; set; }

        /// <summary>
        /// Vynutí si použití RSA padding PSS V1.5 místo PFC15. PSS 1.5 je pro PDF sigantury standardní a doporučované padding schéma.
        /// </summary>
        [JsonProperty(PropertyName = "ForcePKCS_PSS15")]
        public bool ForcePKCS_PSS15 { get; set; }

        /// <summary>
        /// Vynutí použití algoritmu pro pdf signature bez algoritmických parametrů.
        /// </summary>
        [JsonProperty(PropertyName = "CompatibleWithPFDA")]
        public bool CompatibleWithPDFA { get; set; }

        public SignSettingsVO()
        {
            this.TSP_Settings = new TSP_Settings();
            this.SignLook = new SignLook();
            this.EncryptFile = new EncryptFile();
            // Set explicitly because the enum's default value is SHA1, the member at position 0.
            this.HashAlgorithm = eHashAlgorithm.SHA256;
            this.ConversionPdfType = eConversionPdfType.PdfA2b;
            this.ConversionPdfToPdfType = eConversionPdfToPdfType.PdfA2b;
        }

        /// <summary>
        /// Nested objects are copied through their own Clone, and the rest by value. Clone and
        /// Fill_From list the same fourteen properties; a new property must go into both or it is
        /// lost on copy.
        /// </summary>
        public SignSettingsVO Clone()
        {
            return new SignSettingsVO()
            {
                CreateBackupBeforeSign = this.CreateBackupBeforeSign,
                EncryptFile = this.EncryptFile.Clone(),
                SignLook = this.SignLook.Clone(),
                LockFormFields = this.LockFormFields,
                TSP_Settings = this.TSP_Settings.Clone(),
                HashAlgorithm = this.HashAlgorithm,
                SignReason = this.SignReason,
                EnableConversionDocToPdf_BeforeSign = EnableConversionDocToPdf_BeforeSign,
                ConversionPdfType = ConversionPdfType,
                ForcePKCS_PSS15 = this.ForcePKCS_PSS15,
                SignLocation = this.SignLocation,
                EnableConversionPdfToPdf_BeforeSign = EnableConversionPdfToPdf_BeforeSign,
                ConversionPdfToPdfType = ConversionPdfToPdfType,
                CompatibleWithPDFA = CompatibleWithPDFA
            };
        }

        /// <summary>
        /// Převezme obsah z parametru.
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(SignSettingsVO data)
        {
            // Nested objects are filled in place, so references already held to SignLook,
            // EncryptFile or TSP_Settings see the new values. data must be non-null, and this
            // instance's nested objects must be set.
            this.CreateBackupBeforeSign = data.CreateBackupBeforeSign;
            this.LockFormFields = data.LockFormFields;
            this.SignLook.Fill_From(data.SignLook);
            this.EncryptFile.Fill_From(data.EncryptFile);
            this.TSP_Settings.Fill_From(data.TSP_Settings);
            this.HashAlgorithm = data.HashAlgorithm;
            this.SignReason = data.SignReason;
            this.EnableConversionDocToPdf_BeforeSign = data.EnableConversionDocToPdf_BeforeSign;
            this.ForcePKCS_PSS15 = data.ForcePKCS_PSS15;
            this.ConversionPdfType = data.ConversionPdfType;
            this.SignLocation = data.SignLocation;
            this.EnableConversionPdfToPdf_BeforeSign = data.EnableConversionPdfToPdf_BeforeSign;
            this.ConversionPdfToPdfType = data.ConversionPdfToPdfType;
            CompatibleWithPDFA = data.CompatibleWithPDFA;
        }

        /// <summary>
        /// Members take numbers by position (None = 0, PdfA2b = 4), and EnumMember gives the text
        /// used when enums are written as strings. Keep both stable so stored profiles still load.
        /// </summary>
        public enum eConversionPdfToPdfType
        {
            [System.Runtime.Serialization.EnumMember(Value = "None")]
            None,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA1a")]
            PdfA1a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA1b")]
            PdfA1b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2a")]
            PdfA2a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2b")]
            PdfA2b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2u")]
            PdfA2u,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3a")]
            PdfA3a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3b")]
            PdfA3b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3u")]
            PdfA3u
        }

        /// <summary>
        /// Has the same members as eConversionPdfToPdfType but is a distinct type, so a value
        /// cannot be assigned across without a cast.
        /// </summary>
        public enum eConversionPdfType
        {
            [System.Runtime.Serialization.EnumMember(Value = "None")]
            None,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA1a")]
            PdfA1a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA1b")]
            PdfA1b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2a")]
            PdfA2a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2b")]
            PdfA2b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA2u")]
            PdfA2u,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3a")]
            PdfA3a,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3b")]
            PdfA3b,

            [System.Runtime.Serialization.EnumMember(Value = "PdfA3u")]
            PdfA3u
        }

        /// <summary>
        /// Position numbers run from SHA1 = 0 to SHA512 = 3. Adding a member anywhere but the end
        /// renumbers the later ones.
        /// </summary>
        public enum eHashAlgorithm
        {
            [System.Runtime.Serialization.EnumMember(Value = "SHA1")]
            SHA1,
            [System.Runtime.Serialization.EnumMember(Value = "SHA256")]
            SHA256,
            [System.Runtime.Serialization.EnumMember(Value = "SHA384")]
            SHA384,
            [System.Runtime.Serialization.EnumMember(Value = "SHA512")]
            SHA512
        }
    }
}
