/*
 * Maps SecureBlackbox certificate-validator error codes to readable English texts and offers a
 * lookup that falls back to a text chosen by the caller.
 */
using System.Collections.Generic;
using nsoftware.SecureBlackbox;

namespace RENBERA.Signing.Helpers
{
    internal class Helper_SBCodeTexts
    {
        /// <summary>
        /// Returns the text stored for key in dict, or notContainsKeyText (empty by default) when
        /// the key is absent; for example Get(_Validator_CRL_Error_Dic, 1005) gives the
        /// revoked-in-CRL text, while Get(_Validator_CRL_Error_Dic, 9999, "?") gives "?". A null
        /// dict throws when TryGetValue is called on it.
        /// </summary>
        public static string Get(Dictionary<int, string> dict, int key, string notContainsKeyText = "")
        {
            string myT;
            if (dict.TryGetValue(key, out myT))
            {
                return myT;
            }

            return notContainsKeyText;
        }


        /// <summary>
        /// OCSP codes lie in the 2000 range, with 2000 itself as the base value; the field is
        /// public and not readonly, so callers can add or replace entries.
        /// </summary>
        public static Dictionary<int, string> _Validator_OCSP_Error_Dic = new Dictionary<int, string>()
        {
            { 2000, @"Base value for certificate validator OCSP error codes"},
            { 2005, @"Certificate has been found in the OCSP response as revoked"},
            { 2003, @"Error while retrieving the OCSP response"},
            { 2004, @"Error parsing the response or response contained an error code"},
            { 2002, @"OCSP client could not be created or found" },
            { 2001, @"Validation of OCSP response signature failed"},
        };

        /// <summary>
        /// CRL codes follow the same layout in the 1000 range.
        /// </summary>
        public static Dictionary<int, string> _Validator_CRL_Error_Dic = new Dictionary<int, string>()
        {
            { 1000, @"Base value for certificate validator CRL error codes"},
            { 1005, @"Certificate has been found in the CRL as revoked"},
            { 1004, @"Due to some reasons CRLs were not retrieved" },
            { 1002, @"Due to some reasons CRLs were not retrieved" },
            { 1003, @"Error while retrieving the CRL" },
            { 1001, @"Validation of CRL's signature failed"}
        };
    }
}
