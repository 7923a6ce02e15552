using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Xml;
using RENBERA.Signing.Sign.ASIC;
using RENBERA.Signing.Sign.ASIC.Settings;
using Xunit;

namespace RENBERA.Tests.Signing;

public class AsicTests
{
    private static ASICSettings Settings(PkiServer.PkiServer pki, SignatureType type, bool tsp)
    {
        // Baseline_T is chosen only when a timestamp is requested. IncludeTSP on the TSP settings
        // is a separate switch, so it is set as well.
        var s = new ASICSettings { ASICType = type, SignatureLevel = tsp ? ASICLevel.Baseline_T : ASICLevel.aslBaselineB, TSP_Settings = SigningPki.Tsp(pki.TsaUrl) };
        s.TSP_Settings.IncludeTSP = tsp;
        return s;
    }

    /// <summary>Otevře kontejner, zkontroluje mimetype a ověří všechny podpisy; vrátí jména položek.</summary>
    private static List<string> OpenAndVerify(byte[] asice, int signatures)
    {
        using var zip = new ZipArchive(new MemoryStream(asice));
        // ASiC requires mimetype as the first entry, stored without compression. Equal stored and
        // compressed lengths show that.
        Assert.Equal("mimetype", zip.Entries[0].FullName);
        Assert.Equal(zip.Entries[0].Length, zip.Entries[0].CompressedLength);
        Dictionary<string, byte[]> files = zip.Entries.ToDictionary(e => e.FullName, e => { var ms = new MemoryStream(); e.Open().CopyTo(ms); return ms.ToArray(); });
        Assert.Equal("application/vnd.etsi.asic-e+zip", Encoding.ASCII.GetString(files["mimetype"]));

        // Both XAdES (.xml) and CAdES (.p7s) signature entries start with this prefix, so both
        // kinds are counted.
        var sigs = files.Keys.Where(k => k.StartsWith("META-INF/signature")).ToList();
        Assert.Equal(signatures, sigs.Count);
        foreach (string sig in sigs)
        {
            if (sig.EndsWith(".xml"))
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(new MemoryStream(files[sig]));
                // URIs referenced by the XAdES signature are resolved to container entries by full
                // name.
                XadesTests.VerifyAll(doc, uri => files[uri]);
                continue;
            }
            // A CAdES entry signs its ASiC manifest detached, for example META-INF/signature1.p7s
            // pairs with META-INF/ASiCManifest1.xml.
            byte[] manifest = files[sig.Replace("signature", "ASiCManifest").Replace(".p7s", ".xml")];
            var cms = new SignedCms(new ContentInfo(manifest), true);
            cms.Decode(files[sig]);
            cms.CheckSignature(true);
            var m = new XmlDocument();
            m.LoadXml(Encoding.UTF8.GetString(manifest));
            // Each manifest reference must hold the base64 SHA-256 of its entry. A changed data
            // file fails here even though the CMS signature over the manifest still checks.
            foreach (XmlElement r in m.GetElementsByTagName("DataObjectReference", "http://uri.etsi.org/02918/v1.2.1#"))
                Assert.Equal(System.Convert.ToBase64String(SHA256.HashData(files[r.GetAttribute("URI")])), r.InnerText);
        }
        return files.Keys.ToList();
    }

    [Theory]
    [InlineData(SignatureType.XAdES, 1, false)]
    [InlineData(SignatureType.XAdES, 2, true)]
    [InlineData(SignatureType.CAdES, 1, true)]
    [InlineData(SignatureType.CAdES, 2, false)]
    public void Sign_ContainerOpensAndVerifies(SignatureType type, int count, bool tsp)
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        string[] files = Enumerable.Range(1, count).Select(i => Path.Combine(dir, $"file{i}.txt")).ToArray();
        foreach (string f in files)
            File.WriteAllText(f, "obsah " + f);
        var output = new MemoryStream();

        var signer = new ASICSign(Settings(pki, type, tsp), null);
        // One file goes through the stream overload and several through the path overload. Either
        // way the container must hold exactly one signature.
        if (count == 1)
        {
            using var input = File.OpenRead(files[0]);
            signer.Sign(input, output, SigningPki.IssueCert(pki));
        }
        else
        {
            signer.Sign(files, output, SigningPki.IssueCert(pki));
        }

        List<string> names = OpenAndVerify(output.ToArray(), 1);
        Assert.All(files, f => Assert.Contains(Path.GetFileName(f), names));
        Assert.Contains("META-INF/manifest.xml", names);
    }

    [Theory]
    [InlineData(SignatureType.XAdES)]
    [InlineData(SignatureType.CAdES)]
    public void AddAnotherSign_KeepsFirstSignature(SignatureType type)
    {
        using var pki = PkiServer.PkiServer.Start();
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.pdf");
        File.WriteAllText(file, "%PDF-1.4");
        var first = new MemoryStream();
        new ASICSign(Settings(pki, type, false), null).Sign(new[] { file }, first, SigningPki.IssueCert(pki));
        var second = new MemoryStream();

        // The input is a fresh stream over the first container's bytes, so reading starts at
        // position 0.
        new ASICSign(Settings(pki, type, false), null).AddAnotherSign(new MemoryStream(first.ToArray()), second, SigningPki.IssueCert(pki, "CN=Second"));

        OpenAndVerify(second.ToArray(), 2);
    }

    /// <summary>Vybraný .asice (SignFiles_ASIC.SignFile): vstupní kontejner dostane druhý podpis, nevloží se jako datový soubor.</summary>
    [Theory]
    [InlineData(SignatureType.XAdES)]
    [InlineData(SignatureType.CAdES)]
    public void Sign_SelectedContainer_AddsSignature(SignatureType type)
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = Directory.CreateTempSubdirectory().FullName;
        string[] files = { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.txt") };
        foreach (string f in files)
            File.WriteAllText(f, "obsah " + f);
        string asice = Path.Combine(dir, "c.asice");
        using (var first = File.Create(asice))
            new ASICSign(Settings(pki, type, false), null).Sign(files, first, SigningPki.IssueCert(pki));
        var second = new MemoryStream();

        // The .asice is passed to Sign. Only a.txt and b.txt may remain as data entries, so
        // c.asice must not end up inside itself.
        using (var input = File.OpenRead(asice))
            new ASICSign(Settings(pki, type, false), null).Sign(input, second, SigningPki.IssueCert(pki, "CN=Second"));

        List<string> names = OpenAndVerify(second.ToArray(), 2);
        Assert.Equal(new[] { "a.txt", "b.txt" }, names.Where(n => n != "mimetype" && !n.StartsWith("META-INF/")).OrderBy(n => n));
    }
}
