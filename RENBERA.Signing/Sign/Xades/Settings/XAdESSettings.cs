/*
 * Settings for XAdES signing: the XAdES type, sign kind, canonization method and digest, plus
 * timestamp-authority and proxy options.
 */
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Common.Settings;

namespace RENBERA.Signing.Sign.Xades.Settings
{
    public class XAdESSettings
    {
        public enum eHashAlgorithm
        { 
           SHA1,
           SHA256,
           SHA384,
           SHA512,
        }

        public eXAdESType XAdESType { get; set; }
        public eSignKind SignKind { get; set; }
        public eCanonizationMethod CanonizationMethod { get; set; }
        public TSP_Settings TSP_Settings { get; set; }
        public eHashAlgorithm HashAlgorithm;
        public ProxySettings ProxySettings;

        /// <summary>
        /// Creates the nested TSP and proxy settings so they are non-null after construction, and
        /// defaults the digest to SHA256.
        /// </summary>
        public XAdESSettings()
        {
            TSP_Settings = new TSP_Settings();
            HashAlgorithm = eHashAlgorithm.SHA256;
            ProxySettings = new ProxySettings();
            
        }
    }
}
