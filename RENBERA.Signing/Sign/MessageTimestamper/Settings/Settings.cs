/*
 * Options for standalone message timestamping: the digest used for both the input hash and the
 * request, plus timestamp-authority and proxy settings.
 */
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Common.Settings;
namespace RENBERA.Signing.Sign.MessageTimestamper.Settings
{
    public class Settings
    {
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512,
        }

        public eHashAlgorithm HashAlgorithm;

        public TSP_Settings TSP_Settings { get; set; }
        public ProxySettings ProxySettings;

        /// <summary>
        /// Creates both nested settings objects so callers can fill them in directly; the digest
        /// defaults to SHA256.
        /// </summary>
        public Settings()
        {
            TSP_Settings = new TSP_Settings();
            HashAlgorithm = eHashAlgorithm.SHA256;
            ProxySettings = new ProxySettings();            
        }
    }
}
