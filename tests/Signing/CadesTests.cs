using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using RENBERA.Signing.Sign.Cades;
using RENBERA.Signing.Sign.Cades.Settings;
using RENBERA.Signing.Validation.Cades;
using RENBERA.Signing.Validation.Cades.VO;
using Xunit;

namespace RENBERA.Tests.Signing;

public class CadesTests
{
    private static readonly byte[] Data = System.Text.Encoding.UTF8.GetBytes("Podepisovaný dokument");

    private static CadesSettings Settings(PkiServer.PkiServer pki, CadesSettings.eHashAlgorithm hash = CadesSettings.eHashAlgorithm.SHA256)
    {
        return new CadesSettings { HashAlgorithm = hash, CadesType = CadesType.CAdES_T, TSP_Settings = SigningPki.Tsp(pki.TsaUrl) };
    }

    private static byte[] Sign(CadesSettings settings, nsoftware.SecureBlackbox.Certificate cert, bool detached)
    {
        var output = new MemoryStream();
        new CadesSign(settings, null, null).Sign(new MemoryStream(Data), output, cert, detached);
        return output.ToArray();
    }

    private static SignedCms Decode(byte[] cades, bool detached)
    {
        // A detached signature carries no content, so the same data must be supplied before Decode
        // for CheckSignature to hash it.
        var cms = detached ? new SignedCms(new ContentInfo(Data), true) : new SignedCms();
        cms.Decode(cades);
        return cms;
    }

    /// <summary>Počet odpovědí OCSP v RevocationValues { ocspVals [1] SEQUENCE OF BasicOCSPResponse } podepisujícího.</summary>
    internal static int OcspCount(SignerInfo si)
    {
        // Single() fails the test if the revocation values attribute is missing or present twice.
        var values = si.UnsignedAttributes.Cast<CryptographicAttributeObject>().Single(a => a.Oid.Value == "1.2.840.113549.1.9.16.2.24").Values[0];
        // Only the ocspVals field is counted. CRL values in the same structure are not.
        return Org.BouncyCastle.Asn1.Esf.RevocationValues.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(values.RawData)).GetOcspVals().Length;
    }

    [Theory]
    [InlineData(true, CadesSettings.eHashAlgorithm.SHA256, "2.16.840.1.101.3.4.2.1")]
    [InlineData(false, CadesSettings.eHashAlgorithm.SHA384, "2.16.840.1.101.3.4.2.2")]
    [InlineData(false, CadesSettings.eHashAlgorithm.SHA512, "2.16.840.1.101.3.4.2.3")]
    public void Sign_WithTimestamp_Verifies(bool detached, CadesSettings.eHashAlgorithm hash, string hashOid)
    {
        using var pki = PkiServer.PkiServer.Start();
        byte[] cades = Sign(Settings(pki, hash), SigningPki.IssueCert(pki), detached);

        SignedCms cms = Decode(cades, detached);
        cms.CheckSignature(true);
        SignerInfo si = cms.SignerInfos[0];
        // The digest OID must follow the configured hash: SHA-384 and SHA-512 must not fall back
        // to SHA-256.
        Assert.Equal(hashOid, si.DigestAlgorithm.Value);
        Assert.Equal(detached, cms.Detached);
        Assert.Contains(si.SignedAttributes.Cast<CryptographicAttributeObject>(), a => a.Oid.Value == "1.2.840.113549.1.9.16.2.47");
        // The timestamp token sits in the unsigned attributes. It must verify against this
        // signer's signature and the TSA certificate.
        AsnEncodedData tst = si.UnsignedAttributes.Cast<CryptographicAttributeObject>().Single(a => a.Oid.Value == "1.2.840.113549.1.9.16.2.14").Values[0];
        Assert.True(Rfc3161TimestampToken.TryDecode(tst.RawData, out var token, out _));
        Assert.True(token.VerifySignatureForSignerInfo(si, out _, new X509Certificate2Collection(pki.TsaCert)));
    }

    [Fact]
    public void Sign_WithoutTsp_HasNoTimestamp_AndIsCAdES()
    {
        using var pki = PkiServer.PkiServer.Start();
        var settings = Settings(pki);
        // Clearing IncludeTSP alone drops the timestamp, even though CadesType stays CAdES_T.
        settings.TSP_Settings.IncludeTSP = false;

        byte[] cades = Sign(settings, SigningPki.IssueCert(pki), false);

        // With no timestamp, nothing at all is added to the unsigned attributes.
        Assert.Empty(Decode(cades, false).SignerInfos[0].UnsignedAttributes);
        Assert.True(CadesSign.IsCAdESFormat(new MemoryStream(cades)));
        // Plain document bytes are not CMS, so detection returns false instead of throwing.
        Assert.False(CadesSign.IsCAdESFormat(new MemoryStream(Data)));
    }

    [Fact]
    public void AddRevocationData_AddsCertificateAndOcspValues()
    {
        using var pki = PkiServer.PkiServer.Start();
        byte[] cades = Sign(Settings(pki), SigningPki.IssueCert(pki), true);
        var output = new MemoryStream();

        // The signature is detached, so the original data is passed as its own stream.
        new CadesSign(Settings(pki), null, null).AddRevocationData(new MemoryStream(cades), new MemoryStream(Data), output);

        SignedCms cms = Decode(output.ToArray(), true);
        cms.CheckSignature(true);
        var attrs = cms.SignerInfos[0].UnsignedAttributes.Cast<CryptographicAttributeObject>().ToDictionary(a => a.Oid.Value, a => a.Values[0].RawData);
        // Certificate values must be added alongside the OCSP responses.
        Assert.True(attrs.ContainsKey("1.2.840.113549.1.9.16.2.23"));
        // signer's and TSA's certificate answered by OCSP
        Assert.Equal(2, OcspCount(cms.SignerInfos[0]));
    }

    [Fact]
    public void AddAnotherSign_Detached_CounterSignsWithData()
    {
        using var pki = PkiServer.PkiServer.Start();
        byte[] cades = Sign(Settings(pki), SigningPki.IssueCert(pki), true);
        var output = new MemoryStream();

        // The new signer is attached as a countersignature of the first SignerInfo, not as a
        // second top-level signer. The data stream is still required because the input is
        // detached.
        new CadesSign(Settings(pki), null, null).AddAnother_Sign(new MemoryStream(cades), new MemoryStream(Data), output, SigningPki.IssueCert(pki, "CN=Second"));

        SignedCms cms = Decode(output.ToArray(), true);
        cms.CheckSignature(true);
        SignerInfo counter = cms.SignerInfos[0].CounterSignerInfos.Cast<SignerInfo>().Single();
        counter.CheckSignature(true);
        Assert.Equal("CN=Second", counter.Certificate.Subject);
    }

    [Fact]
    public void CadesValidator_ValidAndChangedByte()
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        string data = Path.Combine(dir, "doc.txt"), p7s = Path.Combine(dir, "doc.txt.p7s");
        File.WriteAllBytes(data, Data);
        File.WriteAllBytes(p7s, Sign(Settings(pki), SigningPki.IssueCert(pki), true));
        // Only the local CA is trusted, so every chain must end at it for cvOk.
        var trusted = new SBCustomCertStorage.TElMemoryCertStorage();
        var ca = new SBX509.TElX509Certificate();
        ca.LoadFromBuffer(pki.CaCert.RawData);
        trusted.Add(ca, false);

        ValidationResultVO valid = new CadesValidator().Validate(p7s, data, new ValidateSettingsVO { TrustedCerts = trusted }).Single();
        // Only the last character changes, so the detached signature must stop matching.
        File.WriteAllText(data, "Podepisovaný dokumenX");
        ValidationResultVO changed = new CadesValidator().Validate(p7s, data, new ValidateSettingsVO { TrustedCerts = trusted }).Single();

        Assert.Equal(SBCAdES.TSBCAdESSignatureValidity.Valid, valid.ValidState);
        Assert.Equal("Test", valid.SigningCert.SubjectName.CommonName);
        Assert.All(valid.CertValidResults, x => Assert.Equal(SBX509.TSBCertificateValidity.cvOk, x.Validity));
        Assert.NotEqual(SBCAdES.TSBCAdESSignatureValidity.Valid, changed.ValidState);
    }
}
