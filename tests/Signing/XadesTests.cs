using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using RENBERA.Signing.Sign.Xades;
using RENBERA.Signing.Sign.Xades.Settings;
using Xunit;

namespace RENBERA.Tests.Signing;

public class XadesTests
{
    private const string Xml = "<doc xmlns=\"urn:test\"><item>Podepisovaný obsah</item></doc>";

    private static XAdESSettings Settings(PkiServer.PkiServer pki, eSignKind kind, bool tsp)
    {
        // The tsp flag chooses both the XAdES type and IncludeTSP, which Tsp always turns on.
        var s = new XAdESSettings { SignKind = kind, XAdESType = tsp ? eXAdESType.Ver_1_3_Tsp : eXAdESType.Ver_1_3,
            CanonizationMethod = eCanonizationMethod.Canonical, TSP_Settings = SigningPki.Tsp(pki.TsaUrl) };
        s.TSP_Settings.IncludeTSP = tsp;
        return s;
    }

    /// <summary>Ověří všechny ds:Signature souboru (detached data hledá vedle souboru).</summary>
    internal static int VerifyAll(string file)
    {
        // Whitespace is kept because dropping it changes the canonical form and breaks the
        // digests.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(file);
        // Detached references are resolved relative to the folder of the signed file.
        return VerifyAll(doc, uri => File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(file), uri)));
    }

    /// <summary>Ověří všechny ds:Signature dokumentu přes SignedXml; data externích odkazů dodá external.</summary>
    internal static int VerifyAll(XmlDocument doc, Func<string, byte[]> external)
    {
        var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList();
        foreach (XmlElement sig in signatures)
        {
            var signedXml = new SignedXml(doc);
            // Without the XPath transform among the safe methods, SignedXml rejects signatures
            // that use it.
            signedXml.SafeCanonicalizationMethods.Add(SignedXml.XmlDsigXPathTransformUrl);
            signedXml.LoadXml(sig);
            // An empty URI or one starting with '#' points into the document; all others are
            // external data.
            var refs = signedXml.SignedInfo.References.Cast<Reference>().Where(r => r.Uri.Length > 0 && r.Uri[0] != '#').ToList();
            if (refs.Count == 0)
            {
                Assert.True(signedXml.CheckSignature());
                continue;
            }
            // SignedXml v .NET neotevírá externí URI: otisky dat a podpis SignedInfo zvlášť
            Assert.All(refs, r => Assert.Equal(SHA256.HashData(external(r.Uri)), r.DigestValue));
            var c14n = new XmlDsigC14NTransform();
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            // SignedInfo is copied into its own document so the canonical form covers only that
            // element.
            signedInfo.LoadXml(sig.GetElementsByTagName("SignedInfo", SignedXml.XmlDsigNamespaceUrl)[0].OuterXml);
            foreach (XmlAttribute ns in doc.DocumentElement.Attributes.Cast<XmlAttribute>().Where(a => a.Prefix == "xmlns"))
                signedInfo.DocumentElement.SetAttribute(ns.Name, ns.Value); // inkluzivní c14n bere i jmenné prostory předků (asic:)
            c14n.LoadInput(signedInfo);
            var cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(sig.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
            // The signer is expected to use RSA with SHA256 and PKCS#1 padding.
            Assert.True(cert.GetRSAPublicKey().VerifyData((Stream)c14n.GetOutput(typeof(Stream)), signedXml.Signature.SignatureValue, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
        return signatures.Count;
    }

    [Theory]
    [InlineData(eSignKind.Enveloped, false)]
    [InlineData(eSignKind.Enveloping, true)]
    [InlineData(eSignKind.Detached, false)]
    [InlineData(eSignKind.Detached, true)]
    public void Sign_VerifiesWithSignedXml(eSignKind kind, bool tsp)
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        // The output sits next to the source so a detached reference to it resolves in VerifyAll.
        string source = Path.Combine(dir, "doc.xml"), output = Path.Combine(dir, "doc.xades.xml");
        File.WriteAllText(source, Xml);

        using (var input = File.OpenRead(source))
        using (var outStream = File.Create(output))
            new XAdESSign(Settings(pki, kind, tsp), null, null).Sign(input, outStream, SigningPki.IssueCert(pki), source);

        Assert.Equal(1, VerifyAll(output));
        string xades = File.ReadAllText(output);
        Assert.Contains("SigningCertificateV2", xades);
        Assert.Equal(tsp, xades.Contains("EncapsulatedTimeStamp"));
        if (tsp)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(output);
            var value = new XmlDocument { PreserveWhitespace = true };
            // The signature timestamp covers the exclusive canonical form of the SignatureValue
            // element.
            value.LoadXml(doc.GetElementsByTagName("SignatureValue", SignedXml.XmlDsigNamespaceUrl)[0].OuterXml);
            var c14n = new XmlDsigExcC14NTransform();
            c14n.LoadInput(value);
            byte[] hash = SHA256.HashData((Stream)c14n.GetOutput(typeof(Stream)));
            Assert.True(Rfc3161TimestampToken.TryDecode(Convert.FromBase64String(doc.GetElementsByTagName("EncapsulatedTimeStamp", "http://uri.etsi.org/01903/v1.3.2#")[0].InnerText), out var token, out _));
            Assert.Equal(hash, token.TokenInfo.GetMessageHash().ToArray());
        }
    }

    [Theory]
    [InlineData(eSignKind.Enveloped)]
    [InlineData(eSignKind.Enveloping)]
    public void AddAnotherSign_BothSignaturesVerify(eSignKind kind)
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        var first = new MemoryStream();
        // No source path is given; enveloped and enveloping signatures carry the data inside.
        new XAdESSign(Settings(pki, kind, false), null, null).Sign(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Xml)), first, SigningPki.IssueCert(pki), null);
        string output = Path.Combine(dir, "two.xml");

        using (var outStream = File.Create(output))
            new XAdESSign(Settings(pki, kind, false), null, null).AddAnotherSign(new MemoryStream(first.ToArray()), outStream, SigningPki.IssueCert(pki, "CN=Second"), null);

        Assert.Equal(2, VerifyAll(output));
    }

    [Fact]
    public void Sign_ErrorPaths()
    {
        using var pki = PkiServer.PkiServer.Start();
        var cert = SigningPki.IssueCert(pki);
        var settings = Settings(pki, eSignKind.Enveloped, false);
        // Canonical 1.1 is expected to make SecureBlackbox throw while signing.
        settings.CanonizationMethod = eCanonizationMethod.Canonical_1_1;

        Assert.ThrowsAny<SBBaseClasses.ESecureBlackboxError>(() => new XAdESSign(settings, null, null).Sign(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Xml)), new MemoryStream(), cert, null));
        // An external signature with an empty input must throw exactly Exception, not a subclass.
        Assert.Throws<Exception>(() => new XAdESSign(Settings(pki, eSignKind.External, false), null, null).AddAnotherSign(new MemoryStream(), new MemoryStream(), cert, "a.xml"));
    }
}
