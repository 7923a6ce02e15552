/*
 * Defines the data shapes written to and read from the global settings JSON file: a root object
 * with a proxy block, an app version block and the version that last saved the file. Clone and
 * Fill_From make value copies, so the settings holder can hand data out and take it in without
 * sharing instances.
 */
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs
{
    public class GlobalSettingsVO
    {
        /// <summary>
        /// The constructor does not set this, so it stays null until a save stamps it or a file
        /// supplies it.
        /// </summary>
        [JsonProperty("SaveByVersionApp")]
        public VersionNumber SaveByVersionApp { get; set; }
        [JsonProperty("ProxySettings")]
        public ProxySettingsVO ProxySettings { get; set; }
        [JsonProperty("VersionApp")]
        public VersionAppVO VersionApp { get; set; }

        /// <summary>
        /// The sub-objects are created here, so a fresh instance, or a file missing these keys,
        /// yields non-null blocks; an explicit null in the JSON still overrides them.
        /// </summary>
        public GlobalSettingsVO()
        {
            ProxySettings = new ProxySettingsVO();
            VersionApp = new VersionAppVO();
        }

        /// <summary>
        /// Must run after deserialization, and it repairs only VersionApp.
        /// </summary>
        public void CorrectSettings()
        {
            if (VersionApp == null)
            {
                VersionApp = new VersionAppVO();
            }
        }
    }

    public class VersionAppVO
    {
        [JsonProperty("Major")]
        public int Major { get; set; }
        [JsonProperty("Minor")]
        public int Minor { get; set; }

        /// <summary>
        /// Value copy; changing the clone does not affect this instance.
        /// </summary>
        public VersionAppVO Clone()
        {
            return new VersionAppVO()
            {
                Major = this.Major,
                Minor = this.Minor,
            };
        }

        public void Fill_From(VersionAppVO data)
        {
            Major = data.Major;
            Minor = data.Minor;
        }
    }

    public class ProxySettingsVO
    {
        [JsonProperty("Enable")]
        public bool Enable { get; set; }
        [JsonProperty("Host")]
        public string Host { get; set; }
        [JsonProperty("Port")]
        public int Port { get; set; }
        [JsonProperty("AuthMode")]
        public eAuthType AuthMode { get; set; }
        [JsonProperty("UserName")]
        public string UserName { get; set; }
        [JsonProperty("Password")]
        public string Password { get; set; }

        public ProxySettingsVO()
        {
        }

        public ProxySettingsVO Clone()
        {
            return new ProxySettingsVO()
            {
                AuthMode = this.AuthMode,
                Enable = this.Enable,
                Host = this.Host,
                Password = this.Password,
                Port = this.Port,
                UserName = this.UserName,
            };
        }

        /// <summary>
        /// Overwrites every field, Password included, from data, so data must not be null.
        /// </summary>
        public void Fill_From(ProxySettingsVO data)
        {
            Enable = data.Enable;
            Host = data.Host;
            Password = data.Password;
            Port = data.Port;
            UserName = data.UserName;
            AuthMode = data.AuthMode;
        }

        /// <summary>
        /// The EnumMember values give the text written when the enum is serialized as a string.
        /// </summary>
        public enum eAuthType
        {
            [System.Runtime.Serialization.EnumMember(Value = "NoAuth")]
            NoAuth,
            [System.Runtime.Serialization.EnumMember(Value = "BasicAuth")]
            BasicAuth,
        }
    }

    public class VersionNumber
    {
        /// <summary>
        /// Private setters keep the value fixed after construction; because of JsonProperty,
        /// Newtonsoft.Json can still set them when reading.
        /// </summary>
        [JsonProperty("Major")]
        public int Major { get; private set; }
        [JsonProperty("Minor")]
        public int Minor { get; private set; }
        [JsonProperty("Build")]
        public int Build { get; private set; }

        public VersionNumber()
        {

        }

        public VersionNumber(int major, int minor, int build)
        {
            Major = major;
            Minor = minor;
            Build = build;
        }

        /// <summary>
        /// For example, 2, 7 and 15 give "2.7.15".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", this.Major, this.Minor, this.Build);
        }
    }
}
