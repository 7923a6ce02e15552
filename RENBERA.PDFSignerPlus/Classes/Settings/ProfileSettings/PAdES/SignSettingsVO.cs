using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using Newtonsoft.Json;
using System.Runtime.Serialization;


namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    /// <summary>
    /// PAdES signing options for a profile, stored as JSON through Newtonsoft. The JSON name for
    /// CompatibleWithPDFA is "CompatibleWithPFDA". Stored files are read under that key, so
    /// changing it stops the existing value from loading.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// typ podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SigType")]
        public eSigType SigType { get; set; }
        /// <summary>
        /// casova razitka
        /// </summary>
        [JsonProperty(PropertyName = "TSP_Settings", Required = Required.Always)]
        public TSP_Settings TSP_Settings { get; set; }
        /// <summary>
        /// nastaveni vypadu podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignLook", Required = Required.Always)]
        public SignLook SignLook { get; set; }
        /// <summary>
        /// nastaveni sifrovani souboru
        /// </summary>
        [JsonProperty(PropertyName = "EncryptFile", Required = Required.Always)]
        public EncryptFile EncryptFile { get; set; }
        /// <summary>
        /// Like TSP_Settings, SignLook and EncryptFile, this key is Required.Always.
        /// Deserialization fails when the key is missing or null. The other keys are optional and
        /// keep their constructor defaults when absent.
        /// </summary>
        [JsonProperty(PropertyName = "CreateBackupBeforeSign", Required = Required.Always)]
        public bool CreateBackupBeforeSign { get; set; }

        [JsonProperty(PropertyName = "LockFormFields")]
        public bool LockFormFields { get; set; }

        [JsonProperty(PropertyName = "LockDocument")]
        public bool LockDocument { get; set; }

        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }

        [JsonProperty(PropertyName = "SignReason")]
        public string SignReason { get; set; }

        [JsonProperty(PropertyName = "SignLocation")]
        public string SignLocation { get; set; }

        [JsonProperty(PropertyName = "EnableConversionDocToPdf_BeforeSign")]
        public bool EnableConversionDocToPdf_BeforeSign { get; set; }

        [JsonProperty(PropertyName = "ConversionPdfType")]
        public eConversionPdfType ConversionPdfType { get; set; }

        [JsonProperty(PropertyName = "EnableConversionPdfToPdf_BeforeSign")]
        public bool EnableConversionPdfToPdf_BeforeSign { get; set; }

        [JsonProperty(PropertyName = "ConversionPdfToPdfType")]
        public eConversionPdfToPdfType ConversionPdfToPdfType { get; set; }

        [JsonProperty(PropertyName = "ForcePKCS_PSS15")]
        public bool ForcePKCS_PSS15 { get; set; }

        /// <summary>
        /// Pokud je zaskrtnuto, podpis bude zakodovan do RC4/AES zabezpecenim tak, aby vse bylo v poradku i ve starych
        /// verzich Adobe Readeru
        /// </summary>
        [JsonProperty(PropertyName = "CompatibleWithPFDA")]
        public bool CompatibleWithPDFA { get; set; }

        /// <summary>
        /// Nested objects are never null after construction. The defaults are SHA256, PdfA2b for
        /// both conversions, and PAdES_Basic. Newtonsoft calls this constructor first, so any
        /// optional key missing from the JSON keeps these values.
        /// </summary>
        public SignSettingsVO()
        {
            this.TSP_Settings = new TSP_Settings();
            this.SignLook = new SignLook();
            this.EncryptFile = new EncryptFile();
            this.HashAlgorithm = eHashAlgorithm.SHA256;
            this.ConversionPdfType = eConversionPdfType.PdfA2b;
            this.ConversionPdfToPdfType = eConversionPdfToPdfType.PdfA2b;
            this.SigType = eSigType.PAdES_Basic;
        }

        /// <summary>
        /// The nested settings are cloned, so the copy shares no nested objects with this one.
        /// Strings and enums are copied as values.
        /// </summary>
        public SignSettingsVO Clone()
        {
            return new SignSettingsVO()
            {
                CreateBackupBeforeSign = this.CreateBackupBeforeSign,
                EncryptFile = this.EncryptFile.Clone(),
                SignLook = this.SignLook.Clone(),
                LockFormFields = this.LockFormFields,
                LockDocument = this.LockDocument,
                TSP_Settings = this.TSP_Settings.Clone(),
                HashAlgorithm = this.HashAlgorithm,
                SignReason = this.SignReason,
                EnableConversionDocToPdf_BeforeSign = this.EnableConversionDocToPdf_BeforeSign,
                ConversionPdfType = this.ConversionPdfType,
                ForcePKCS_PSS15 = this.ForcePKCS_PSS15,
                SignLocation = this.SignLocation,
                EnableConversionPdfToPdf_BeforeSign = this.EnableConversionPdfToPdf_BeforeSign,
                ConversionPdfToPdfType = this.ConversionPdfToPdfType,
                CompatibleWithPDFA = this.CompatibleWithPDFA,

                SigType = this.SigType,
            };
        }

        /// <summary>
        /// Copies into the existing nested objects instead of replacing them, so other references
        /// to this SignLook, EncryptFile and TSP_Settings see the new values. The nested objects of
        /// data must not be null.
        /// </summary>
        public void Fill_From(SignSettingsVO data)
        {
            this.CreateBackupBeforeSign = data.CreateBackupBeforeSign;
            this.LockFormFields = data.LockFormFields;
            this.LockDocument = data.LockDocument;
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
            this.CompatibleWithPDFA = data.CompatibleWithPDFA;
            this.SigType = data.SigType;

        }

        #region Enumerations

        /// <summary>
        /// Type of General Conversion to Pdf
        /// </summary>
        public enum eConversionPdfToPdfType
        {
            /// <summary>
            /// Disable the General Pdf Conversion
            /// </summary>
            [EnumMember(Value = "None")]
            None,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_1A
            /// </summary>
            [EnumMember(Value = "PdfA1a")]
            PdfA1a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_1B
            /// </summary>
            [EnumMember(Value = "PdfA1b")]
            PdfA1b,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_2A
            /// </summary>
            [EnumMember(Value = "PdfA2a")]
            PdfA2a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_2B
            /// </summary>
            [EnumMember(Value = "PdfA2b")]
            PdfA2b,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_2U
            /// </summary>
            [EnumMember(Value = "PdfA2u")]
            PdfA2u,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_3A
            /// </summary>
            [EnumMember(Value = "PdfA3a")]
            PdfA3a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_3B
            /// </summary>
            [EnumMember(Value = "PdfA3b")]
            PdfA3b,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_3U
            /// </summary>
            [EnumMember(Value = "PdfA3u")]
            PdfA3u,
        };

        /// <summary>
        /// Type of General Conversion to Pdf
        /// </summary>
        public enum eConversionPdfType
        {
            /// <summary>
            /// Disable the General Pdf Conversion
            /// </summary>
            [EnumMember(Value = "None")]
            None,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_1A
            /// </summary>
            [EnumMember(Value = "PdfA1a")]
            PdfA1a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_1B
            /// </summary>
            [EnumMember(Value = "PdfA1b")]
            PdfA1b,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_2A
            /// </summary>
            [EnumMember(Value = "PdfA2a")]
            PdfA2a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_2B
            /// </summary>
            [EnumMember(Value = "PdfA2b")]
            PdfA2b,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_2U
            /// </summary>
            [EnumMember(Value = "PdfA2u")]
            PdfA2u,

            /// <summary>
            /// Conversion of the General Pdf to PdfA_3A
            /// </summary>
            [EnumMember(Value = "PdfA3a")]
            PdfA3a,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_3B
            /// </summary>
            [EnumMember(Value = "PdfA3b")]
            PdfA3b,
            /// <summary>
            /// Conversion of the General Pdf to PdfA_3U
            /// </summary>
            [EnumMember(Value = "PdfA3u")]
            PdfA3u,
        };

        /// <summary>
        /// Hash algoritmus.
        /// </summary>
        public enum eHashAlgorithm
        {
            /// <summary>
            /// SHA-1 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA1")]
            SHA1,

            /// <summary>
            /// SHA-256 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA256")]
            SHA256,

            /// <summary>
            /// SHA-384 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA384")]
            SHA384,

            /// <summary>
            /// SHA-512 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA512")]
            SHA512,
        }


        /// <summary>
        /// Typ podpisu.
        /// </summary>
        public enum eSigType
        {
            /// <summary>
            /// The EnumMember strings are the text used when these enums are written as strings, as
            /// with StringEnumConverter. Changing one stops stored values matching that member.
            /// This holds for every enum in this class.
            /// </summary>
            [EnumMember(Value = "PAdES_Basic")]
            PAdES_Basic,

            [EnumMember(Value = "PAdES_LT")]
            PAdES_LT,

            /// <summary>
            /// Members here have no explicit numbers, so PAdES_T is 2. New members belong at the
            /// end to keep the existing integer values.
            /// </summary>
            [EnumMember(Value = "PAdES_T")]
            PAdES_T,

        }
        #endregion
    }
}
