using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    /// <summary>
    /// Root of the saved profile configuration: the active profile, the per-certificate data and
    /// one list per signature type.
    /// </summary>
    public class ProfilesSettingsVO
    {
        /// <summary>
        /// Aktuálně zvolený podpisový certifikát identifikovaný jeho SHA256 thumbprint
        /// </summary>
        [JsonProperty(PropertyName = "SelectedCertTimepstampSHA256")]
        public string SelectedCertSHA256Fingerprint;

        /// <summary>
        /// Verze programu pro kterou je tato konfigurace uložena
        /// </summary>
        [JsonProperty(PropertyName = "SaveByVersionApp")]
        public VersionNumber SaveByVersionApp { get; set; }

        /// <summary>
        /// Id aktivního profilu.
        /// </summary>
        [JsonProperty(PropertyName = "ActiveProfileId")]
        public Guid? ActiveProfileId { get; set; }

        /// <summary>
        /// Dodatečná uživatelská data získaná na základě certifikátu nebo hash.
        /// Má more pro jeden hash, více profilů !
        /// </summary>
        [JsonProperty(PropertyName = "CertsAdditionalData")]
        public List<CertAdditionalData> CertsAdditionalData { get; set; }

        /// <summary>
        /// Stored under the JSON key "Profiles". With DisallowNull, a missing key keeps the empty
        /// list made in the constructor, while an explicit null makes deserialization throw. The
        /// same holds for every profile list below.
        /// </summary>
        [JsonProperty(PropertyName = "Profiles", Required = Required.DisallowNull)]
        public List<ProfileOldVO> ProfilesOld { get; set; }

        /// <summary>
        /// Pole konfigurací pro nastavení podepisování pdf dokmunetů.
        /// </summary>
        [JsonProperty(PropertyName = "PAdESProfiles", Required = Required.DisallowNull)]
        public List<ProfilePAdESVO> PAdESProfiles { get; set; }

        /// <summary>
        /// Pole konfigurací pro natavení podepisování pomoci CAdES
        /// </summary>
        [JsonProperty(PropertyName = "CAdESProfiles", Required = Required.DisallowNull)]
        public List<ProfileCAdESVO> CAdESProfiles { get; set; }

        /// <summary>
        /// Pole konfigurací pro natavení podepisování pomocí ASIC
        /// </summary>
        [JsonProperty(PropertyName = "ASICProfiles", Required = Required.DisallowNull)]
        public List<ProfileASICVO> ASICProfiles { get; set; }

        /// <summary>
        /// Pole konfigurací pro natavení podepisování pomocí XAdES v4.1
        /// </summary>
        [JsonProperty(PropertyName = "XAdESProfiles", Required = Required.DisallowNull)]
        public List<ProfileXAdESVO> XAdESProfiles { get; set; }

        /// <summary>
        /// Pole konfigurací pro natavení podepisování pomocí ABOK
        /// </summary>
        [JsonProperty(PropertyName = "ABOKProfiles", Required = Required.DisallowNull)]
        public List<ProfileABOKVO> ABOKProfiles { get; set; }

        /// <summary>
        /// Pole konfigurací pro natavení podepisování pomocí ZPMZ
        /// </summary>
        [JsonProperty(PropertyName = "ZPMZProfiles", Required = Required.DisallowNull)]
        public List<ProfileZPMZVO> ZPMZProfiles { get; set; }

        /// <summary>
        /// Every list starts empty so callers can count or add without a null check, also after
        /// loading a file that lacks some keys.
        /// </summary>
        public ProfilesSettingsVO()
        {
            this.ProfilesOld = new List<ProfileOldVO>();
            this.PAdESProfiles = new List<ProfilePAdESVO>();
            this.CAdESProfiles = new List<ProfileCAdESVO>();
            this.ASICProfiles = new List<ProfileASICVO>();
            this.XAdESProfiles = new List<ProfileXAdESVO>();
            this.ABOKProfiles = new List<ProfileABOKVO>();
            this.ZPMZProfiles = new List<ProfileZPMZVO>();
            // CertsAdditionalData has no DisallowNull, so a JSON null there replaces this list
            // with null.
            this.CertsAdditionalData = new List<CertAdditionalData>();
        }
    }
}
