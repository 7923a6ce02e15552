using System.IO;
using System.Linq;
using SBX509;

namespace RENBERA.Signing.Tools
{
    public static class CertHelper
    {
        /// <summary>
        /// Copy of the certificate (without private key), independent of its source.
        /// </summary>
        public static TElX509Certificate CreateCopy(TElX509Certificate cert)
        {
            // Round-trips through the saved encoding, so the copy shares no object state with the
            // source. Per the summary, the private key is not carried.
            using (var ms = new MemoryStream())
            {
                cert.SaveToStream(ms);
                return LoadCert(ms.ToArray());
            }
        }

        /// <summary>
        /// Certificate from DER/PEM bytes.
        /// </summary>
        public static TElX509Certificate LoadCert(byte[] certBinary)
        {
            var cert = new TElX509Certificate();
            cert.LoadFromBuffer(certBinary);
            return cert;
        }

        /// <summary>
        /// Certificate from a file (PFX/P12 with private key, DER, PEM).
        /// </summary>
        public static OldAPI_Certificate LoadCert(string path, string password)
        {
            var cert = new TElX509Certificate();
            // A nonzero result is the library's load error code, which is reported in the
            // exception message.
            int res = cert.LoadFromFileAuto(path, password);
            if (res != 0)
                throw new System.Exception($"Certifikát \"{path}\" nelze načíst (kód {res}).");

            return new OldAPI_Certificate(cert);
        }

        /// <summary>
        /// SHA-256 fingerprint, upper case hex.
        /// </summary>
        public static string GetSHA256Fingerprint(TElX509Certificate cert) => SB_Utils.DigestToStr256(cert.GetHashSHA256());

        /// <summary>
        /// Readable subject/issuer: "CN, OU, O, C" (empty parts skipped).
        /// </summary>
        public static string Get_IssuerOrSubjectString(TName name)
        {
            // The order is fixed as CN, OU, O, C. Null or empty parts are dropped, so a name with
            // none of them yields "".
            return string.Join(", ", new[] { name.CommonName, name.OrganizationUnit, name.Organization, name.Country }.Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
