/*
 * Asks SecureBlackbox's CertificateValidator whether a certificate has qualified status, using the
 * system certificate stores and an optional proxy. The answer and any exception come back together
 * in a tuple instead of being thrown.
 */
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Common.Settings;
using nsoftware.SecureBlackbox;
using System;
using ProxySettings = RENBERA.Signing.Sign.Common.Settings.ProxySettings;

namespace RENBERA.Signing.Tools.CertTypeDetector
{
    public static class DetectEUCertQualified
    {
        /// <summary>
        /// Returns (Qualified, null) on success. Any exception during setup or the lookup comes
        /// back as (false, ex), so callers must check error to tell a failure from a certificate
        /// that is simply not qualified.
        /// </summary>
        public static (bool ok, Exception error) IsQualified(Certificate crt, ProxySettings proxy = null)
        {
            try
            {
                using (var validator = new CertificateValidator())
                {
                    validator.UseSystemCertificates = true;
                    validator.Certificate = crt;

                    // nedetejeme revokaci, cekame az za CheckINSTrust
                    validator.RevocationCheck = CertificateValidatorRevocationChecks.None;

                    // A null proxy leaves the validator's proxy settings untouched.
                    if (proxy != null)
                        ProxyConfiguration.SetProxy(validator.Proxy, proxy);

                    validator.TLSSettings.AutoValidateCertificates = true;

                    // Fills QualifiedInfo, which is read on the next line while the validator is
                    // still alive inside the using block.
                    validator.GetQualifiedStatus();

                    return (validator.QualifiedInfo.Qualified, null);

                }
            }
            catch (Exception ex)
            {
                return (false, ex);
            }
        }        
    }
}
