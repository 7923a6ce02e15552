using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using RENBERA.PDFSignerPlus.Classes.SignFiles;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Tests.Signing;
using SBX509;
using Xunit;
using ConsoleSign = RENBERA.PDFSignerPlus.Console.SignFile;
using Profiles = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
using TSPs = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings;
using XAdESKind = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES.SignSettingsVO.eSignKind;

namespace RENBERA.Tests.App;

/// <summary>Podepisování souborů tak, jak ho spouští okno (SignFilesWorker) a příkaz sign (SignFile.Sign).</summary>
[Collection("AppSettings")]
public class SignFilesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets its own PKI server, stopped in
    /// Dispose.
    /// </summary>
    readonly PkiServer.PkiServer _pki = PkiServer.PkiServer.Start();
    readonly string _dir = AppTestEnv.NewDir();
    readonly string _pfx;
    bool _consoleMode;

    public SignFilesTests()
    {
        ProfileSettingsTests.FreshSettings();
        SettingsManager.AddDefaultProfileIfNotExist();
        // The default TSP points at the local TSA, so timestamped profiles never reach an outside
        // server.
        TSPs.Current.GetTSP(TSPs.Current.DefaultTspId).TSPData.TSP_Url = _pki.TsaUrl;
        _pfx = Path.Combine(_dir, "signer.pfx");
        File.WriteAllBytes(_pfx, _pki.IssueSignerPfx("CN=Jan Novák", "pass"));
    }

    public void Dispose() => _pki.Dispose();

    string NewFile(string name, string text)
    {
        string file = Path.Combine(_dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    FileProtokol[] Run(object profileVO, ProfileWrapper.ProfileType type, params string[] files)
    {
        var cert = new TElX509Certificate();
        cert.LoadFromFileAuto(_pfx, "pass");
        var worker = new SignFilesWorker(_consoleMode) { SignProfile = new ProfileWrapper(profileVO, type, Guid.NewGuid(), "test") };
        // The same PFX is loaded twice, once for each certificate API the worker takes.
        worker.Run(files, new SignFilesWorker_Certificate(new OldAPI_Certificate(cert), new NewAPI_Certificate(new nsoftware.SecureBlackbox.Certificate(_pfx, "pass"), null)));
        // Run only starts the work. The protocol is read after waiting for completion.
        AsyncHelper.RunSync(() => worker.WaitToCompleteAsync());
        return worker.FileProtokol;
    }

    /// <summary>Ověří oddělený CMS podpis dat a vrátí počet podpisů (s kontrasignacemi).</summary>
    static int CheckDetachedCms(string signature, string data)
    {
        // true means detached: the content comes from the data file, not from the signature.
        var cms = new SignedCms(new ContentInfo(File.ReadAllBytes(data)), true);
        cms.Decode(File.ReadAllBytes(signature));
        // true checks the signature value only, not the certificate chain.
        cms.CheckSignature(true);
        // Top-level signers plus the countersignatures of the first signer.
        return cms.SignerInfos.Count + cms.SignerInfos[0].CounterSignerInfos.Count;
    }

    [Fact]
    public void ConsoleSign_DefaultPAdESProfile_FromPfxThenFromUserStore()
    {
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        ConsoleSign.Sign(pdf, _pfx, "pass", true, null);
        Assert.Equal(new[] { (true, true, false) }, PadesEnv.Read(pdf));

        // PersistKeySet keeps the private key usable once the certificate is in the store. The
        // finally block removes it again, leaving the user store as it was.
        using var x509 = X509CertificateLoader.LoadPkcs12FromFile(_pfx, "pass", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(x509);
        try
        {
            // This overload finds the certificate in the user store by thumbprint.
            ConsoleSign.Sign(pdf, x509.Thumbprint, true, null);
        }
        finally
        {
            store.Remove(x509);
        }
        // Read lists the newly added signature before the earlier one.
        Assert.Equal(new[] { (false, true, false), (true, true, false) }, PadesEnv.Read(pdf));
    }

    [Theory]
    [InlineData("missing.pdf", "pass", null, "Could not find file")]
    [InlineData("doc.pdf", "wrong", null, "Fail load cert from file")]
    [InlineData("doc.pdf", "pass", "Neznámý profil", "Profile not exist")]
    public void ConsoleSign_Errors_ThrowClearMessage(string file, string pass, string profile, string message)
    {
        // doc.pdf exists for every row, so the first row fails only on its missing file.
        File.Copy(PadesEnv.MakePdf((595, 842, 0)), Path.Combine(_dir, "doc.pdf"));
        var ex = Assert.ThrowsAny<Exception>(() => ConsoleSign.Sign(Path.Combine(_dir, file), _pfx, pass, true, profile));
        // The expected text may sit in the inner exception.
        Assert.Contains(message, ex.Message + ex.InnerException?.Message);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PAdES_VisibleWithTimestampAndBackup_ErrorForNotPdf(bool convertToPdfA)
    {
        var profile = Profiles.Current.PAdESManipulator.Get(Profiles.Current.PAdESManipulator.AddDefaultProfile_T());
        profile.SignSettings.SignLook.Pages.FirstPage = true;
        profile.SignSettings.TSP_Settings.TSPId = TSPs.Current.DefaultTspId;
        profile.SignSettings.EnableConversionPdfToPdf_BeforeSign = convertToPdfA;
        profile.SignSettings.ConversionPdfToPdfType = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.SignSettingsVO.eConversionPdfToPdfType.PdfA2b;
        string pdf = Path.Combine(_dir, "a.pdf");
        File.Copy(PadesEnv.MakePdf((595, 842, 0)), pdf);

        var result = Run(profile, ProfileWrapper.ProfileType.PAdES, pdf, NewFile("b.txt", "text"));

        // There is one protocol entry per file, in the given order. The non-PDF file fails without
        // stopping the batch.
        Assert.Equal(new[] { FileProtokol.eState.Successs, FileProtokol.eState.Error }, result.Select(x => x.State));
        Assert.Equal("Dokument není ve formátu PDF.", result[1].Message);
        Assert.Equal(new[] { (true, true, false) }, PadesEnv.Read(pdf));
        using (var fs = File.OpenRead(pdf))
        using (var doc = new SBPDF.TElPDFDocument())
        {
            doc.Open(fs);
            Assert.Equal(1, ((SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)doc.Signatures[0].Handler).TimestampCount);
        }
        // The original is kept as a .bak file beside the signed PDF.
        Assert.True(File.Exists(pdf + ".bak"));
    }

    [Fact]
    public void CAdES_NewThenAddSignature()
    {
        var profile = Profiles.Current.CAdESManipulator.Get(Profiles.Current.CAdESManipulator.AddDefaultProfile());
        string file = NewFile("data.txt", "obsah");

        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.CAdES, file).Single().State);
        // The second run adds a signature to the existing .CADES file, hence the count of 2 below.
        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.CAdES, file).Single().State);

        Assert.Equal(2, CheckDetachedCms(file + ".CADES", file));
        Assert.True(File.Exists(file + ".CADES.bak"));
    }

    [Theory]
    [InlineData(XAdESKind.Enveloped)]
    [InlineData(XAdESKind.External)]
    public void XAdES_EnvelopedInPlace_DetachedBeside(XAdESKind kind)
    {
        var profile = Profiles.Current.XAdESManipulator.Get(Profiles.Current.XAdESManipulator.AddDefaultProfile());
        profile.SignSettings.SignKind = kind;
        string xml = NewFile("doc.xml", "<doc><a>1</a></doc>");

        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.XAdES, xml).Single().State);

        // obalující podpis je v souboru, oddělený vedle něj a původní soubor zůstává
        bool detached = kind == XAdESKind.External;
        // An enveloped signature rewrites the XML in place. An external one leaves it unchanged
        // and writes .XAdES beside it.
        Assert.Equal(detached, File.ReadAllText(xml) == "<doc><a>1</a></doc>");
        Assert.Equal(1, XadesTests.VerifyAll(detached ? xml + ".XAdES" : xml));
    }

    [Fact]
    public void ASiCE_SeveralFilesIntoOneContainer_ThenSignatureAdded()
    {
        var profile = Profiles.Current.ASICManipulator.Get(Profiles.Current.ASICManipulator.AddDefaultProfile());
        string a = NewFile("a.txt", "A"), b = NewFile("b.txt", "B");

        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.ASIC, a, b).Single().State);

        // The container is named after the folder holding the files and is placed in that folder.
        string container = Path.Combine(_dir, Path.GetFileName(_dir) + SignFiles_ASIC.CONST_Default_AsiceExtension);
        var zip = ZipFile.OpenRead(container);
        Assert.Equal(new[] { "a.txt", "b.txt" }, zip.Entries.Select(x => x.FullName).Where(x => x.EndsWith(".txt")));
        Assert.Single(zip.Entries, x => x.FullName.StartsWith("META-INF/signature"));
        zip.Dispose();

        // vybraný kontejner mezi soubory: podepíše se jen on (další podpis do něj)
        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.ASIC, a, container).Single().State);
        using var zip2 = ZipFile.OpenRead(container);
        Assert.Equal(2, zip2.Entries.Count(x => x.FullName.StartsWith("META-INF/signature")));
    }

    [Fact]
    public void ASiCE_WithTimestamp_CarriesSignerAndTsaRevocationData()
    {
        var profile = Profiles.Current.ASICManipulator.Get(Profiles.Current.ASICManipulator.AddDefaultProfile());
        profile.SignSettings.TSP_Settings.IncludeTSP = true;
        profile.SignSettings.TSP_Settings.TSPId = TSPs.Current.DefaultTspId;

        Assert.Equal(FileProtokol.eState.Successs, Run(profile, ProfileWrapper.ProfileType.ASIC, NewFile("a.txt", "A")).Single().State);

        // Exactly one container may exist in the folder.
        using var zip = ZipFile.OpenRead(Directory.GetFiles(_dir, "*" + SignFiles_ASIC.CONST_Default_AsiceExtension).Single());
        var signature = new MemoryStream();
        zip.Entries.Single(x => x.FullName.StartsWith("META-INF/signature")).Open().CopyTo(signature);
        var cms = new SignedCms();
        cms.Decode(signature.ToArray());
        // OCSP odpovědi pro certifikát podepisujícího i TSA
        Assert.Equal(2, CadesTests.OcspCount(cms.SignerInfos[0]));
    }

    [Fact]
    public void ZPMZ_RefusedInConsoleMode()
    {
        var profile = Profiles.Current.ZPMZManipulator.Get(Profiles.Current.ZPMZManipulator.AddDefaultProfile());
        // Set before Run, because the worker is created inside Run.
        _consoleMode = true;

        var result = Run(profile, ProfileWrapper.ProfileType.ZPMZ, NewFile("a.txt", "A"));

        Assert.Equal("Nepodporované podepisování v konsolovém módu", result.Single().Message);
        // Refused before anything is written: no output file appears.
        Assert.False(File.Exists(Path.Combine(_dir, "Overeni.txt")));
    }

    [Fact]
    public void ABOK_PlaToEp1ThenEp2_OtherFileRefused()
    {
        var profile = Profiles.Current.ABOKManipulator.Get(Profiles.Current.ABOKManipulator.AddDefaultProfile());
        string pla = NewFile("plan.pla", "ABOK");

        // The same .pla file twice: the first run writes .ep1, the second .ep2. Any other
        // extension is refused.
        var result = Run(profile, ProfileWrapper.ProfileType.ABOK, pla, pla, NewFile("plan.txt", "x"));

        Assert.Equal(new[] { FileProtokol.eState.Successs, FileProtokol.eState.Successs, FileProtokol.eState.Error }, result.Select(x => x.State));
        Assert.Equal(1, CheckDetachedCms(Path.Combine(_dir, "plan.ep1"), pla));
        Assert.Equal(1, CheckDetachedCms(Path.Combine(_dir, "plan.ep2"), pla));
    }
}
