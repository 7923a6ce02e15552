// Stand-in for SecureBlackbox (not available here): new-API certificate (nsoftware.SecureBlackbox.Certificate, CertificateList),
// handing on to System.Security.Cryptography.X509Certificates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.SecureBlackbox
{
    public class Certificate : IDisposable
    {
        /// <summary>Vlastní certifikát .NET (pro ostatní části stand-inu).</summary>
        internal X509Certificate2 X509;

        public Certificate()
        {
        }

        internal Certificate(X509Certificate2 cert)
        {
            X509 = cert;
        }

        /// <summary>Načte certifikát z DER.</summary>
        public Certificate(byte[] bytes)
        {
            X509 = X509CertificateLoader.LoadCertificate(bytes);
        }

        /// <summary>Načte PFX/P12 i se soukromým klíčem; při chybě vyhodí výjimku.</summary>
        public Certificate(string path, string password)
        {
            X509 = X509CertificateLoader.LoadPkcs12FromFile(path, password, X509KeyStorageFlags.Exportable);
        }

        public string Subject { get { return X509.Subject; } }

        public string Issuer { get { return X509.Issuer; } }

        /// <summary>Tvar "/C=CZ/O=.../CN=..."; atributy bez zkratky jako tečkové OID (např. "2.5.4.65").</summary>
        public string SubjectRDN { get { return FormatRDN(X509.SubjectName); } }

        public string IssuerRDN { get { return FormatRDN(X509.IssuerName); } }

        /// <summary>OID certifikačních politik oddělené "|".</summary>
        public string PolicyIDs
        {
            get
            {
                X509Extension ext = X509.Extensions["2.5.29.32"];
                if (ext == null)
                    return string.Empty;
                return string.Join("|", SBStrUtils.__Global.ReadFirstOids(ext.RawData));
            }
        }

        /// <summary>UTC.</summary>
        public string ValidFrom { get { return X509.NotBefore.ToUniversalTime().ToString("u"); } }

        public string ValidTo { get { return X509.NotAfter.ToUniversalTime().ToString("u"); } }

        /// <summary>DER.</summary>
        public byte[] Bytes { get { return X509.RawData; } }

        private static readonly Dictionary<string, string> _shortNames = new Dictionary<string, string>
        {
            { "2.5.4.3", "CN" }, { "2.5.4.6", "C" }, { "2.5.4.7", "L" }, { "2.5.4.8", "ST" },
            { "2.5.4.10", "O" }, { "2.5.4.11", "OU" }, { "1.2.840.113549.1.9.1", "E" },
        };

        private static string FormatRDN(X500DistinguishedName dn)
        {
            return string.Concat(dn.EnumerateRelativeDistinguishedNames().Where(x => !x.HasMultipleElements).Select(x =>
            {
                string oid = x.GetSingleElementType().Value;
                return "/" + (_shortNames.TryGetValue(oid, out string name) ? name : oid) + "=" + x.GetSingleElementValue();
            }));
        }

        public void Dispose()
        {
            X509?.Dispose();
        }
    }

    public class CertificateList : List<Certificate>
    {
    }
}
