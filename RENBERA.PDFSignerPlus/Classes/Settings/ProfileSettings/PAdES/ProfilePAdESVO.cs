/*
 * Holds one PAdES signing profile for JSON storage: its identity, display fields and a
 * SignSettingsVO tree. Required.Always makes Json.NET deserialization fail when ProfileId, Name or
 * SignSettings is missing or null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    public class ProfilePAdESVO: IProfileVO
    {
        [JsonProperty(PropertyName = "ProfileId", Required = Required.Always)]
        public Guid ProfileId { get; set; }

        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Note")]
        public string Note { get; set; }

        [JsonProperty(PropertyName = "IsDefault")]
        public bool IsDefault { get; set; }

        [JsonProperty(PropertyName = "TimestampLastChange")]
        public DateTime TimestampLastChangeUtc { get; set; }

        [JsonProperty(PropertyName = "SignSettings", Required = Required.Always)]
        public SignSettingsVO SignSettings { get; set; }

        public ProfilePAdESVO()
        {
            // Created here so that Fill_From can fill SignSettings in place on a new instance.
            SignSettings = new SignSettingsVO();
        }


        /// <summary>
        /// Deep-copies the settings through SignSettingsVO.Clone. TimestampLastChangeUtc is not
        /// set, so the copy holds default(DateTime).
        /// </summary>
        public ProfilePAdESVO Clone()
        {
            return new ProfilePAdESVO()
            {
                Name = this.Name,
                ProfileId = this.ProfileId,
                SignSettings = this.SignSettings.Clone(),
                Note = this.Note,
                IsDefault = this.IsDefault
            };
        }

        /// <summary>
        /// Overwrites only Name, Note and the settings tree, in place. ProfileId, IsDefault and
        /// TimestampLastChangeUtc keep this instance's values.
        /// </summary>
        public void Fill_From(ProfilePAdESVO data)
        {
            Name = data.Name;
            Note = data.Note;
            SignSettings.Fill_From(data.SignSettings);
        }

    }
}
