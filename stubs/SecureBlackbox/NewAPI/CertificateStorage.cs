// Stand-in for SecureBlackbox (not available here): new-API certificate storage, manager and validator
// (nsoftware.SecureBlackbox.CertificateStorage, CertificateManager, CertificateValidator), handing on to
// X509Store and the certificate's own extensions.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace nsoftware.SecureBlackbox
{
    public class CertificateStorage : IDisposable
    {
        private X509Certificate2Collection _certs = new X509Certificate2Collection();

        public CertificateList SelectedCertificates { get; } = new CertificateList();

        /// <summary>"system://currentuser@localhost/?store=MY&amp;readonly=1" = úložiště X509Store(My, CurrentUser).</summary>
        public void Open(string uri)
        {
            var u = new Uri(uri);
            StoreLocation location = u.UserInfo.Equals("localmachine", StringComparison.OrdinalIgnoreCase) ? StoreLocation.LocalMachine : StoreLocation.CurrentUser;
            using (var store = new X509Store(HttpUtility.ParseQueryString(u.Query)["store"], location))
            {
                store.Open(OpenFlags.ReadOnly);
                _certs = store.Certificates;
            }
        }

        /// <summary>Filtr "fingerprint:HEX" (SHA-1 = 40 znaků, SHA-256 = 64 znaků).</summary>
        public void Select(string filter, bool privateKeyNeeded, int maxCount)
        {
            string hex = filter.Substring(filter.IndexOf(':') + 1);
            HashAlgorithmName alg = hex.Length == 40 ? HashAlgorithmName.SHA1 : HashAlgorithmName.SHA256;
            SelectedCertificates.Clear();
            SelectedCertificates.AddRange(_certs
                .Where(x => Convert.ToHexString(x.GetCertHash(alg)).Equals(hex, StringComparison.OrdinalIgnoreCase))
                .Take(maxCount).Select(x => new Certificate(x)));
        }

        public void Dispose()
        {
        }
    }

    public class CertificateManager : IDisposable
    {
        public Certificate Certificate { get; set; }

        /// <summary>"ExtQualifiedStatement[Value]" = hex hodnoty rozšíření QCStatements ("" když chybí).</summary>
        public string Config(string name)
        {
            if (name != "ExtQualifiedStatement[Value]")
                throw new NotSupportedException(name);
            X509Extension ext = Certificate.X509.Extensions[QCStatements.Oid];
            return ext == null ? string.Empty : Convert.ToHexString(ext.RawData);
        }

        public void Dispose()
        {
        }
    }

    public enum CertificateValidatorRevocationChecks
    {
        None,
        Auto,
        AllCRL,
        AllOCSP,
        AllCRLAndOCSP,
        AnyCRL,
        AnyOCSP,
        AnyCRLOrOCSP,
        AnyOCSPOrCRL,
    }

    public class TLSSettings
    {
        public bool AutoValidateCertificates { get; set; }
    }

    public class QualifiedInfo
    {
        public bool Qualified { get; internal set; }
    }

    /// <summary>
    /// Kvalifikovaný status nelze zjistit z důvěryhodných seznamů EU (bez sítě); rozhoduje prohlášení QcCompliance
    /// (0.4.0.1862.1.1) v rozšíření QCStatements certifikátu.
    /// </summary>
    public class CertificateValidator : IDisposable
    {
        public bool UseSystemCertificates { get; set; }
        public Certificate Certificate { get; set; }
        public CertificateValidatorRevocationChecks RevocationCheck { get; set; }
        public ProxySettings Proxy { get; } = new ProxySettings();
        public TLSSettings TLSSettings { get; } = new TLSSettings();
        public QualifiedInfo QualifiedInfo { get; } = new QualifiedInfo();

        public void GetQualifiedStatus()
        {
            QualifiedInfo.Qualified = QCStatements.Read(Certificate.X509).Contains("0.4.0.1862.1.1");
        }

        public void Dispose()
        {
        }
    }

    internal static class QCStatements
    {
        internal const string Oid = "1.3.6.1.5.5.7.1.3";

        /// <summary>OID jednotlivých prohlášení (statementId).</summary>
        internal static string[] Read(X509Certificate2 cert)
        {
            X509Extension ext = cert.Extensions[Oid];
            if (ext == null)
                return Array.Empty<string>();
            return SBStrUtils.__Global.ReadFirstOids(ext.RawData).ToArray();
        }
    }
}
