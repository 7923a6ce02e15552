using nsoftware.SecureBlackbox;
using System;
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES
{
    /// <summary>
    /// XAdES signing profile. ProfileId, Name and SignSettings are required Always, so loading
    /// throws if any of them is missing or null.
    /// </summary>
    public class ProfileXAdESVO : IProfileVO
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
        /// Poznámka k profilu
        /// </summary>
        [JsonProperty(PropertyName = "Note")]
        public string Note { get; set; }

        /// <summary>
        /// Umožnuje nastavit aktuální profil jako výchozí.
        /// Tato hodnota je vren, pokud je profil označen za výchozí.
        /// </summary>
        [JsonProperty(PropertyName = "IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Časová značka poslední změny tohoto profilu.
        /// </summary>
        [JsonProperty(PropertyName = "TimestampLastChange")]
        public DateTime TimestampLastChangeUtc { get; set; }

        /// <summary>
        /// Nastavení parametrů podpisu
        /// </summary>
        [JsonProperty(PropertyName = "SignSettings", Required = Required.Always)]
        public SignSettingsVO SignSettings { get; set; }

        /// <summary>
        /// SignSettings is created here so Clone and Fill_From work on a fresh instance; the
        /// deserializer replaces it with the stored object.
        /// </summary>
        public ProfileXAdESVO()
        {
            this.SignSettings = new SignSettingsVO();
        }

        /// <summary>
        /// Provede deep copy
        /// </summary>
        /// <returns></returns>
        public ProfileXAdESVO Clone()
        {
            // SignSettings is copied through its own Clone; the other members are strings, value
            // types or a Guid.
            return new ProfileXAdESVO()
            {
                Name = this.Name,
                ProfileId = this.ProfileId,
                SignSettings = SignSettings.Clone(),
                Note = Note,
                IsDefault = IsDefault,
                TimestampLastChangeUtc = TimestampLastChangeUtc
            };
        }

        /// <summary>
        /// Převezme obsah z parametru.
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(ProfileXAdESVO data)
        {
            // Only name, note and sign settings are taken over; ProfileId, IsDefault and
            // TimestampLastChangeUtc keep their values. A null data throws NullReferenceException.
            this.Name = data.Name;
            this.Note = data.Note;
            // Copied into the existing object, so references held to this.SignSettings stay valid.
            this.SignSettings.Fill_From(data.SignSettings);
        }
    }
}
