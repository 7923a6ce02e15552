/*
 * Holds an enable flag and a password under fixed JSON names; Clone returns a new instance with
 * both values, and Fill_From overwrites both in place from another instance.
 */
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    public class EncryptFile
    {
        [JsonProperty("Enable")]
        public bool    Enable;

        [JsonProperty("Password")]
        public string  Password;

        public EncryptFile Clone()
        {
            return new EncryptFile() { Enable = Enable,
                                       Password = Password
            };
        }

        public void Fill_From(EncryptFile data)
        {
            Enable = data.Enable;
            Password = data.Password;
        }
    }
}
