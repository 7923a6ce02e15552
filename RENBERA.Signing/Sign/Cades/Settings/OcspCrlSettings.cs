/*
 * Holds revocation-checking choices: whether OCSP and CRL are consulted, which of them is
 * mandatory, and the SecureBlackbox preference for their order. The constructor consults and
 * requires both with crpCheckAll. Each Init method overwrites all six fields with one preset, so
 * when several are called in turn only the last preset remains.
 */
using nsoftware.SecureBlackbox;

namespace RENBERA.Signing.Sign.Cades.Settings
{
    public class OcspCrlSettings
    {
        public bool Check_OCSP;
        public bool Check_CRL;

        public bool Mandatory_RevocationCheck;
        public bool Mandatory_OCSPCheck;
        public bool Mandatory_CRLCheck;

        public SBCertValidator.TSBX509RevocationCheckPreference RevocationCheckPreference;

        public OcspCrlSettings()
        {
            RevocationCheckPreference = SBCertValidator.TSBX509RevocationCheckPreference.crpCheckAll;

            Check_CRL = true;
            Check_OCSP = true;

            Mandatory_CRLCheck = true;
            Mandatory_OCSPCheck = true;
            Mandatory_RevocationCheck = true;
        }

        /// <summary>
        /// OCSP alone and required: CRL is not consulted, and OCSP is preferred.
        /// </summary>
        public void Init_MandatoryOCSPOnly()
        {
            RevocationCheckPreference = SBCertValidator.TSBX509RevocationCheckPreference.crpPreferOCSP;
            Check_CRL = false;
            Check_OCSP = true;

            Mandatory_CRLCheck = false;
            Mandatory_OCSPCheck = true;
            Mandatory_RevocationCheck = true;
        }

        /// <summary>
        /// Sets the same flags as the constructor, but prefers OCSP instead of checking all.
        /// </summary>
        public void Init_MandatoryOCSPAndCrl()
        {
            RevocationCheckPreference = SBCertValidator.TSBX509RevocationCheckPreference.crpPreferOCSP;
            Check_CRL = true;
            Check_OCSP = true;

            Mandatory_CRLCheck = true;
            Mandatory_OCSPCheck = true;
            Mandatory_RevocationCheck = true;
        }

        /// <summary>
        /// Both sources are consulted with OCSP preferred, but all three Mandatory flags are false.
        /// </summary>
        public void Init_OCSPAndCrl()
        {
            RevocationCheckPreference = SBCertValidator.TSBX509RevocationCheckPreference.crpPreferOCSP;
            Check_CRL = true;
            Check_OCSP = true;

            Mandatory_CRLCheck = false;
            Mandatory_OCSPCheck = false;
            Mandatory_RevocationCheck = false;
        }

        /// <summary>
        /// CRL alone and required, the mirror of Init_MandatoryOCSPOnly with CRL preferred.
        /// </summary>
        public void Init_MandatoryCRLOnly()
        {
            RevocationCheckPreference = SBCertValidator.TSBX509RevocationCheckPreference.crpPreferCRL;
            Check_CRL = true;
            Check_OCSP = false;

            Mandatory_CRLCheck = true;
            Mandatory_OCSPCheck = false;
            Mandatory_RevocationCheck = true;
        }
    }
}
