using System;
using System.Formats.Asn1;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using nsoftware.SecureBlackbox;
using RENBERA.Signing;
using RENBERA.Signing.Tools;
using RENBERA.Signing.Tools.CertTypeDetector;
using SBX509;
using Xunit;

namespace RENBERA.Tests.Signing;

public class CertificatesTests
{
    static string WritePfx(byte[] pfx)
    {
        // A random file name keeps parallel tests from sharing a PFX.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
        File.WriteAllBytes(path, pfx);
        return path;
    }

    [Fact]
    public void ReadCert_FromPfxAndUserStore_BySha1AndSha256()
    {
        using var pki = PkiServer.PkiServer.Start();
        // A fresh GUID in the subject keeps each run's certificate distinct in the user store.
        string path = WritePfx(pki.IssueSignerPfx("CN=Store Test " + Guid.NewGuid(), "pass"));
        // PersistKeySet keeps the private key usable through the store after this instance is
        // added and later disposed.
        using var x = X509CertificateLoader.LoadPkcs12FromFile(path, "pass", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        string sha1 = x.Thumbprint, sha256 = x.GetCertHashString(HashAlgorithmName.SHA256);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(x);
        // The finally block removes the store entry and the temp file, so a failed assert does not
        // leave the certificate in the user's store.
        try
        {
            using (var fromFile = CertHelper.LoadCert(path, "pass"))
            using (var old256 = CertificateStorageReader.GetCert_BySHA256(sha256))
            using (var old1 = CertificateStorageReader.GetCert_BySHA1(sha1))
            using (var new256 = CertificateStorageReader_NewAPI.GetCert_BySHA256(sha256))
            using (var new1 = CertificateStorageReader_NewAPI.GetCert_BySHA1(sha1))
            {
                Assert.True(fromFile.Cert.PrivateKeyExists);
                Assert.Equal(sha256, CertHelper.GetSHA256Fingerprint(fromFile.Cert));
                Assert.True(old256.Cert.PrivateKeyExists);
                Assert.Equal(x.GetNameInfo(X509NameType.SimpleName, false), old1.Cert.SubjectName.CommonName);
                Assert.Equal(x.RawData, new256.Cert.Bytes);
                Assert.Equal(x.RawData, new1.Cert.Bytes);
            }
            var info = new CertificateStorageReader().GetAll().Single(c => c.CertSHA256Fingerprint == sha256);
            Assert.Equal(x.SerialNumber, Convert.ToHexString(info.SerialNumber)); // big-endian (CustomCertInfo)
            Assert.Equal(CustomCertInfo.SystemStore.My, info.StoreLocation);
            // An unknown fingerprint yields the shared Null instance rather than null or an
            // exception.
            Assert.Same(OldAPI_Certificate.Null, CertificateStorageReader.GetCert_BySHA256(new string('0', 64)));
            Assert.Same(NewAPI_Certificate.Null, CertificateStorageReader_NewAPI.GetCert_BySHA1(new string('0', 40)));
        }
        finally
        {
            store.Remove(x);
            File.Delete(path);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Detect_QualifiedAndQSCD_FromQCStatements(bool qualified)
    {
        using var pki = PkiServer.PkiServer.Start();
        // The flag decides whether the issued certificate carries the QC statements the detectors
        // read.
        string path = WritePfx(pki.IssueSignerPfx("CN=QC Test", "pass", qualified));
        try
        {
            using var cert = new Certificate(path, "pass");
            var detNew = new CertPropertiesDetectorNew();
            detNew.Analyze(cert);
            var detOld = new CertPropertiesDetector();
            detOld.Analyze(CertHelper.LoadCert(path, "pass").Cert);

            Assert.Equal(qualified, detNew.Has_PublicKeyOnQualifyDevice);
            Assert.Equal(qualified, detOld.Has_PublicKeyOnQualifyDevice);
            Assert.False(detNew.WasDetectByCZRules);
            // IsQualified returns its verdict together with any exception. A null exception means
            // detection completed.
            Assert.Equal((qualified, (Exception)null), DetectEUCertQualified.IsQualified(cert));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Detect_PostSignumRules_PolicyQcTypeAndPseudonym()
    {
        // The certificate is self-signed, so this common name is also the issuer name. These
        // detectors are expected to apply the CZ rules here, unlike for certificates from the
        // local PKI.
        var dn = new X500DistinguishedNameBuilder();
        dn.AddCommonName("PostSignum Qualified CA test");
        dn.Add("2.5.4.65", "Pepa");
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest(dn.Build(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Certificate policies extension: one PolicyInformation holding only the policy OID, with
        // no qualifiers.
        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence()) using (w.PushSequence()) w.WriteObjectIdentifier("0.4.0.194112.1.2"); // kvalifikovany podpis
        req.CertificateExtensions.Add(new X509Extension("2.5.29.32", w.Encode(), false));
        // QC statements extension: a statement with no info, and a QcType statement whose nested
        // sequence lists one type OID.
        w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        {
            using (w.PushSequence()) w.WriteObjectIdentifier("0.4.0.1862.1.4");
            using (w.PushSequence()) { w.WriteObjectIdentifier("0.4.0.1862.1.6"); using (w.PushSequence()) w.WriteObjectIdentifier("0.4.0.1862.1.6.2"); }
        }
        req.CertificateExtensions.Add(new X509Extension("1.3.6.1.5.5.7.1.3", w.Encode(), false));
        // Validity runs from yesterday to tomorrow, so small clock differences cannot make the
        // certificate not yet valid.
        using var x = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        string path = WritePfx(x.Export(X509ContentType.Pfx, "p"));
        try
        {
            using var cert = new Certificate(path, "p");
            var detNew = new CertPropertiesDetectorNew();
            detNew.Analyze(cert);
            var detOld = new CertPropertiesDetector();
            // The old detector reads the same certificate from its DER bytes, without the private
            // key.
            detOld.Analyze(CertHelper.LoadCert(x.RawData));

            // Both detectors must agree: qualified signature, qualified seal and pseudonym set,
            // ZarucenaSignature not set.
            foreach (var d in new[] { (detNew.WasDetectByCZRules, detNew.Has_QualifySignature, detNew.Has_QualifySeal, detNew.Has_ZarucenaSignature, detNew.Has_SubjectPseudonym),
                                      (true, detOld.Has_QualifySignature, detOld.Has_QualifySeal, detOld.Has_ZarucenaSignature, detOld.Has_SubjectPseudonym) })
                Assert.Equal((true, true, true, false, true), d);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void QCertLoader_ReadsCertificatesOfGivenTsl()
    {
        using var pki = PkiServer.PkiServer.Start();
        // This is a minimal trusted list with two providers. The loader must return their
        // certificates as raw DER in document order.
        string xml = "<tsl:TrustServiceStatusList xmlns:tsl='http://uri.etsi.org/02231/v2#'><tsl:TrustServiceProviderList>"
            + string.Concat(new[] { pki.CaCert, pki.TsaCert }.Select(c => "<tsl:TrustServiceProvider><tsl:TSPServices><tsl:TSPService><tsl:ServiceInformation><tsl:ServiceDigitalIdentity><tsl:DigitalId><tsl:X509Certificate>"
                + Convert.ToBase64String(c.RawData) + "</tsl:X509Certificate></tsl:DigitalId></tsl:ServiceDigitalIdentity></tsl:ServiceInformation></tsl:TSPService></tsl:TSPServices></tsl:TrustServiceProvider>"))
            + "</tsl:TrustServiceProviderList></tsl:TrustServiceStatusList>";

        var certs = new QCertLoader().GetCACertificates(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        Assert.Equal(new[] { pki.CaCert.RawData, pki.TsaCert.RawData }, certs);
    }
}
