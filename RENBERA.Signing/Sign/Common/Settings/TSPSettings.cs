/*
 * Holds the timestamp-authority options shared by the signing settings: whether to timestamp at
 * all, which URL and policy to use, and how to log in to the authority.
 */
using nsoftware.SecureBlackbox;
using System;

namespace RENBERA.Signing.Sign.Common.Settings
{
    public class TSP_Settings
    {
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512,
        }
        public enum eTSPLoginType
        {
            None,
            NamePass,
            Certificate,
        }

        public bool IncludeTSP;
        public eHashAlgorithm TSP_HashAlgorithm;        
        public eTSPLoginType LoginType;
        public String TSP_OIDPolicy;
        public String TSP_Url;
        public string TSP_Login;
        public string TSP_Pass;

        /// <summary>
        /// Read only when LoginType is Certificate; its Cert is added to the TLS client chain of
        /// the request.
        /// </summary>
        public NewAPI_Certificate TSP_AuthorizeCertificate;

        /// <summary>
        /// IncludeTSP keeps its default of false, so a new instance requests no timestamp until
        /// that field is set.
        /// </summary>
        public TSP_Settings()
        {
            LoginType = eTSPLoginType.None;
            TSP_HashAlgorithm = eHashAlgorithm.SHA1;
        }
        
    }
}
