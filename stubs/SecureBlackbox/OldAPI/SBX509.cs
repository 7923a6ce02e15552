// Stand-in for SecureBlackbox (not available here): old-API X.509 certificate (SBX509),
// handing on to System.Security.Cryptography.X509Certificates (+ BouncyCastle for ValidateWithCA).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBTypes;
using SBX509Ext;

namespace SBX509
{
    public class TElX509Certificate : IDisposable
    {
        /// <summary>Vlastní certifikát .NET (pro ostatní části stand-inu).</summary>
        internal X509Certificate2 X509;

        public TElX509Certificate()
        {
        }

        internal TElX509Certificate(X509Certificate2 cert, string storageName = null)
        {
            X509 = cert;
            StorageName = storageName;
        }

        /// <summary>Název systémového úložiště, ze kterého certifikát pochází ("My", "Root", ...).</summary>
        public string StorageName { get; internal set; }

        public int LoadFromBuffer(byte[] der)
        {
            return LoadAuto(der, null);
        }

        /// <summary>DER nebo PEM, jinak PFX/P12. 0 = úspěch.</summary>
        public int LoadFromBufferAuto(byte[] buffer, int offset, int count, string password)
        {
            return LoadAuto(buffer.AsSpan(offset, count).ToArray(), password);
        }

        public int LoadFromFileAuto(string path, string password)
        {
            return LoadAuto(File.ReadAllBytes(path), password);
        }

        private int LoadAuto(byte[] data, string password)
        {
            try
            {
                X509 = X509CertificateLoader.LoadCertificate(data);
                return 0;
            }
            catch (CryptographicException)
            {
            }
            try
            {
                X509 = X509CertificateLoader.LoadPkcs12(data, password, X509KeyStorageFlags.Exportable);
                return 0;
            }
            catch (CryptographicException)
            {
                return 1;
            }
        }

        /// <summary>PEM certifikátu (+ soukromý klíč zašifrovaný heslem jako PKCS#8, pokud je k dispozici).</summary>
        public void SaveToStreamPEM(Stream stream, string password)
        {
            string pem = X509.ExportCertificatePem() + "\n";
            using (AsymmetricAlgorithm key = (AsymmetricAlgorithm)X509.GetRSAPrivateKey() ?? X509.GetECDsaPrivateKey())
            {
                if (key != null)
                {
                    pem += key.ExportEncryptedPkcs8PrivateKeyPem(password, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 100000)) + "\n";
                }
            }
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(pem);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Opak <see cref="SaveToStreamPEM"/>; count 0 = do konce proudu. 0 = úspěch.</summary>
        public int LoadFromStreamPEM(Stream stream, string password, int count)
        {
            try
            {
                byte[] data = new byte[count > 0 ? count : stream.Length - stream.Position];
                stream.ReadExactly(data);
                string pem = System.Text.Encoding.ASCII.GetString(data);
                X509 = pem.Contains("ENCRYPTED PRIVATE KEY")
                    ? X509Certificate2.CreateFromEncryptedPem(pem, pem, password)
                    : X509Certificate2.CreateFromPem(pem);
                return 0;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is ArgumentException)
            {
                return 1;
            }
        }

        public void SaveToStream(Stream stream)
        {
            stream.Write(X509.RawData, 0, X509.RawData.Length);
        }

        public TName SubjectName { get { return new TName(X509.SubjectName); } }

        public TName IssuerName { get { return new TName(X509.IssuerName); } }

        public TElRelativeDistinguishedName SubjectRDN { get { return X509 == null ? null : new TElRelativeDistinguishedName(X509.SubjectName); } }

        public TElRelativeDistinguishedName IssuerRDN { get { return X509 == null ? null : new TElRelativeDistinguishedName(X509.IssuerName); } }

        public DateTime ValidFrom { get { return X509.NotBefore.ToUniversalTime(); } }

        public DateTime ValidTo { get { return X509.NotAfter.ToUniversalTime(); } }

        /// <summary>Nejnižší bajt první (jako SecureBlackbox).</summary>
        public byte[] SerialNumber { get { return X509.GetSerialNumber(); } }

        public bool PrivateKeyExists { get { return X509.HasPrivateKey; } }

        public TMessageDigest256 GetHashSHA256()
        {
            return new TMessageDigest256(X509.GetCertHash(HashAlgorithmName.SHA256));
        }

        /// <summary>Ověří podpis certifikátu veřejným klíčem CA.</summary>
        public bool ValidateWithCA(TElX509Certificate ca)
        {
            try
            {
                var bc = new Org.BouncyCastle.X509.X509CertificateParser();
                bc.ReadCertificate(X509.RawData).Verify(bc.ReadCertificate(ca.X509.RawData).GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public TElCertificateExtensions Extensions { get { return new TElCertificateExtensions(X509); } }

        /// <summary>Podkladový X509Certificate2 sdílí i úložiště, které ho vydalo; uvolní ho GC.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Rozebrané jméno (subjekt/vydavatel); hodnoty zůstávají platné i po uvolnění certifikátu.</summary>
    public struct TName
    {
        public string Country;
        public string Organization;
        public string OrganizationUnit;
        public string CommonName;

        internal TName(X500DistinguishedName dn)
        {
            Country = TElRelativeDistinguishedName.FirstValue(dn, "2.5.4.6");
            Organization = TElRelativeDistinguishedName.FirstValue(dn, "2.5.4.10");
            OrganizationUnit = TElRelativeDistinguishedName.FirstValue(dn, "2.5.4.11");
            CommonName = TElRelativeDistinguishedName.FirstValue(dn, "2.5.4.3");
        }
    }

    public class TElRelativeDistinguishedName
    {
        private readonly X500DistinguishedName _dn;

        internal TElRelativeDistinguishedName(X500DistinguishedName dn)
        {
            _dn = dn;
        }

        /// <summary>
        /// Multi-valued RDNs are skipped, so an attribute that SecureBlackbox would find inside one
        /// yields an empty string here.
        /// </summary>
        internal static string FirstValue(X500DistinguishedName dn, string oid)
        {
            return dn.EnumerateRelativeDistinguishedNames()
                .Where(x => !x.HasMultipleElements && x.GetSingleElementType().Value == oid)
                .Select(x => x.GetSingleElementValue()).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>Hodnota prvního atributu s OID (obsahové bajty OID); prázdné pole, když chybí.</summary>
        public byte[] GetFirstValueByOID(byte[] oidContent)
        {
            return System.Text.Encoding.UTF8.GetBytes(FirstValue(_dn, SBStrUtils.__Global.OIDToStr(oidContent)));
        }

        public string SaveToDNString()
        {
            return _dn.Name;
        }
    }

    public enum TSBCertificateValidity
    {
        cvOk = 0,
        cvSelfSigned,
        cvInvalid,
        cvStorageError,
        cvChainUnvalidated,
    }
}
