using Newtonsoft.Json;
using System.Net.Cache;
using System.Runtime.Serialization;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES
{
    /// <summary>
    /// Signing options for XAdES. Clone and Fill_From copy every setting, so a new property must be
    /// added to both.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// Nastavení TSP serveru
        /// </summary>
        [JsonProperty(PropertyName = "TSP_Settings", Required = Required.Always)]
        public TSP_Settings TSP_Settings { get; set; }

        /// <summary>
        /// Zapne vytvoření zalohowací kopie dokumentu před provedením jeho podpisu.
        /// </summary>
        [JsonProperty(PropertyName = "CreateBackupBeforeSign", Required = Required.Always)]
        public bool CreateBackupBeforeSign { get; set; }

        /// <summary>
        /// Hash algoritmus pro vytvoření podpisu
        /// </summary>
        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Přípona názvu souboru s podpisem XAdES.
        /// </summary>
        [JsonProperty(PropertyName = "CadesNameExtension")]
        public string XadesNameExtension { get; set; }

        /// <summary>
        /// Způsob provedení podpisu XAdES
        /// </summary>
        [JsonProperty(PropertyName = "SignKind")]
        public eSignKind SignKind { get; set; }

        /// <summary>
        /// Umožnuje nastavit způsob canonikalizace dat v XML dokumentu
        /// </summary>
        [JsonProperty(PropertyName = "CanonizationMethod")]
        public eCanonizationMethod CanonizationMethod { get; set; }

        /// <summary>
        /// Required.Always on TSP_Settings and CreateBackupBeforeSign makes deserialization throw
        /// when either key is missing from the JSON, whatever defaults are set here.
        /// </summary>
        public SignSettingsVO()
        {
            this.TSP_Settings = new TSP_Settings();
            this.HashAlgorithm = eHashAlgorithm.SHA256;
            // Stored under the JSON key "CadesNameExtension", not the property name. Renaming that
            // key stops existing profiles from loading this value.
            this.XadesNameExtension = ".XAdES";
            // SignKind is not set and stays Enveloped, the first member. CreateBackupBeforeSign
            // stays false.
            this.CanonizationMethod = eCanonizationMethod.Canonical;
        }

        public SignSettingsVO Clone()
        {
            // TSP_Settings is cloned, so the copy never shares the nested object with the source.
            return new SignSettingsVO()
            {
                CreateBackupBeforeSign = this.CreateBackupBeforeSign,
                TSP_Settings = this.TSP_Settings.Clone(),
                HashAlgorithm = this.HashAlgorithm,
                XadesNameExtension = this.XadesNameExtension,
                CanonizationMethod = this.CanonizationMethod,
                SignKind = this.SignKind
            };
        }

        /// <summary>
        /// Převezme obsah z parametru.
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(SignSettingsVO data)
        {
            this.CreateBackupBeforeSign = data.CreateBackupBeforeSign;
            // Copies into the existing TSP_Settings instead of replacing it, so holders of
            // this.TSP_Settings see the new values. A null data or data.TSP_Settings throws
            // NullReferenceException.
            this.TSP_Settings.Fill_From(data.TSP_Settings);
            this.HashAlgorithm = data.HashAlgorithm;
            this.XadesNameExtension = data.XadesNameExtension;
            this.CanonizationMethod = data.CanonizationMethod;
            this.SignKind = data.SignKind;
        }

        /// <summary>
        /// Without a string enum converter, Json.NET writes the numeric value, so reordering or
        /// inserting members changes how saved profiles read back.
        /// </summary>
        public enum eHashAlgorithm
        {
            [EnumMember(Value = "SHA1")]
            SHA1,
            [EnumMember(Value = "SHA256")]
            SHA256,
            [EnumMember(Value = "SHA384")]
            SHA384,
            [EnumMember(Value = "SHA512")]
            SHA512
        }

        /// <summary>
        /// Způsob provedení podpisu XAdES
        /// </summary>
        public enum eSignKind
        {
            [EnumMember(Value = "Enveloped")]
            Enveloped, // "Enveloped" - Generates an enveloped signature.
            [EnumMember(Value = "Enveloping")]
            Enveloping, // "Enveloping" - Generates an enveloping signature.
            [EnumMember(Value = "External")]
            External,  // "External" - Generates an external signature.
        }

        /// <summary>
        /// Způsob canonikalizace XML dokumentu
        /// </summary>
        public enum eCanonizationMethod
        {
            [EnumMember(Value = "None")]
            None,
            [EnumMember(Value = "Canonical")]
            Canonical,
            [EnumMember(Value = "CanonicalWithComments")]
            CanonicalWithComments,
            [EnumMember(Value = "Canonical_1_1")]
            Canonical_1_1,
            [EnumMember(Value = "CanonicalWithComments_1_1")]
            CanonicalWithComments_1_1,
            [EnumMember(Value = "CanonicalExclusive")]
            CanonicalExclusive,
            [EnumMember(Value = "CanonicalExclusiveWithComments")]
            CanonicalExclusiveWithComments,
            [EnumMember(Value = "CanonicalMinimal")]
            CanonicalMinimal
        }
    }
}
