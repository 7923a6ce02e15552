/*
 * Prepares the SecureBlackbox PDF and PAdES units and formats SHA-256 digests as text. SB_Init
 * registers the public-key PDF security handler, initializes the units and registers HTTP and LDAP
 * factories that fetch CRLs, OCSP answers and certificates during chain validation. DigestToStr256
 * yields the fingerprint strings that CertificateStorageReader matches exactly against its set of
 * qualified issuer fingerprints.
 */
#pragma warning disable CS0105

using RENBERA.Shared.Helpers;
using SBBufferUtils;
using SBPAdES;
using SBPDF;
using SBPDFSecurity;
using SBRSA;
using SBTypes;

using Other = RENBERA.Shared.Helpers.Other;

namespace RENBERA.Signing
{
    public class SB_Utils
    {
        public static void SB_Init()
        {
            // Unregistering before registering keeps repeated SB_Init calls from stacking the same
            // handler.
            SBPDF.__Global.UnregisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);
            SBPDF.__Global.RegisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);

            SBPDF.__Global.Initialize();
            SBPAdES.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();

            SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();

            SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory();

            SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
            SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();

            SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory();
        }

        /// <summary>
        /// The string version of the digest.
        /// </summary>
        public static string DigestToStr256(TMessageDigest256 digest) => SBBufferUtils.__Global.DigestToStr256(digest, true);
    }
}
