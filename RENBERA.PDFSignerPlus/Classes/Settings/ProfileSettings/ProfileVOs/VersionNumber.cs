/*
 * Holds a three-part program version. Newtonsoft.Json can fill the private setters because each
 * property carries JsonProperty, so deserialization restores Major, Minor and Build.
 */
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    public class VersionNumber
    {
        [JsonProperty(PropertyName = "Major")]
        public int Major { get; private set; }

        [JsonProperty(PropertyName = "Minor")]
        public int Minor { get; private set; }

        [JsonProperty(PropertyName = "Build")]
        public int Build { get; private set; }

        public VersionNumber()
        {
        }

        public VersionNumber(int major, int minor, int build)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
        }

        public override string ToString()
        {
            // For example, new VersionNumber(2, 5, 17) gives "2.5.17", and the parameterless
            // constructor gives "0.0.0".
            return string.Format("{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
