/*
 * Holds the choices that ASICSign reads at each signing: signature type, level, hash algorithm,
 * timestamp settings and proxy settings. The constructor creates fresh TSP and proxy settings and
 * picks SHA256 and the unknown level, while ASICType keeps its enum default unless set.
 */
using RENBERA.Signing.Sign.Common.Settings;
using nsoftware.SecureBlackbox;
using ProxySettings = RENBERA.Signing.Sign.Common.Settings.ProxySettings;

namespace RENBERA.Signing.Sign.ASIC.Settings
{
    public class ASICSettings
    {
        public SignatureType ASICType { get; set; }

        public ASICLevel SignatureLevel { get; set; }
        public TSP_Settings TSP_Settings { get; set; }
        public ProxySettings ProxySettings;
        public eHashAlgorithm HashAlgorithm;

        public ASICSettings()
        {
            TSP_Settings = new TSP_Settings();
            HashAlgorithm = eHashAlgorithm.SHA256;
            // aslUnknown is passed through to the signer as AdESSignatureLevels.aslUnknown unless
            // the caller sets a level.
            SignatureLevel = ASICLevel.aslUnknown;
            ProxySettings = new ProxySettings();
        }

        /// <summary>
        /// Values are numbered 0 to 3, and ASICSign maps each one to a hash name and to a timestamp
        /// digest.
        /// </summary>
        public enum eHashAlgorithm
        {
            /// <summary>
            /// SHA-1/RSA cryptographic algorithm cobination
            /// </summary>
            SHA1 = 0,

            /// <summary>
            /// SHA-256/RSA cryptographic algorithm cobination
            /// </summary>
            SHA256 = 1,

            /// <summary>
            /// SHA-384/RSA cryptographic algorithm cobination
            /// </summary>
            SHA384 = 2,

            /// <summary>
            /// SHA-512/RSA cryptographic algorithm cobination
            /// </summary>
            SHA512 = 3
        };
    }
}
