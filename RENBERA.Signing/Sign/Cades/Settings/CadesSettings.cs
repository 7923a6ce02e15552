/*
 * Holds the options CadesSign reads: signature level, TSP, OCSP/CRL, proxy and hash algorithm. The
 * constructor creates every nested settings object and defaults the hash to SHA256, so none of
 * these starts null.
 */
using RENBERA.Signing.Sign.Common.Settings;

namespace RENBERA.Signing.Sign.Cades.Settings
{
    public class CadesSettings
    {
        public CadesType CadesType { get; set; }
        public TSP_Settings TSP_Settings { get; set; }
        public OcspCrlSettings OcspCrlSettings { get; set; }

        public ProxySettings ProxySettings;

        public eHashAlgorithm HashAlgorithm;
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        public CadesSettings()
        {
            TSP_Settings = new TSP_Settings();
            HashAlgorithm = eHashAlgorithm.SHA256;
            OcspCrlSettings = new OcspCrlSettings();

            ProxySettings = new ProxySettings();
        }
    }
}
