using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using Xunit;

namespace RENBERA.Tests.App;

/// <summary>
/// Tests in one xUnit collection run one after another, so the shared application settings are
/// never touched by two tests at once.
/// </summary>
[Collection("AppSettings")]
public class LicenceTests
{
    [Fact]
    public void NoLicenceFile_IsTrialFromRecordedInstallDate_AllowsSigning()
    {
        DateTime install = WinRegisterManager.Current.Get_Configuration().InstallDateUTC;
        Assert.Equal(install, WinRegisterManager.Current.Get_Configuration().InstallDateUTC); // zapsáno jen poprvé
        // The install date must fall within the last hour, so it is written when this test process
        // first reads the configuration.
        Assert.InRange(install, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow);

        var licManager = new LicenceManager();
        // This takes the install date, not the expiry date. The expiry is derived below as the
        // install date plus 30 days.
        licManager.Set_DateTrialExpire(install);
        // Called with no argument and no licence file, so the result is a trial.
        licManager.LoadLicence();
        LicenceValidityInfo info = licManager.Get_ValidityInfo();

        Assert.True(info.IsTrial);
        Assert.True(info.Get_AllowSignning());
        Assert.True(info.IsLicenceType(eLicenceType.None));
        // The expiry is compared in local time, converted from the UTC install date.
        Assert.Equal(install.ToLocalTime().AddDays(30), info.TrialDateExpire);
    }

    /// <summary>
    /// Boundary case: 30 days after install signing is still allowed, and at 31 days the trial has
    /// expired.
    /// </summary>
    [Theory]
    [InlineData(30, true)]
    [InlineData(31, false)]
    public void Trial_EndsThirtyDaysAfterInstall(int installDaysAgo, bool allowSigning)
    {
        var licManager = new LicenceManager();
        licManager.Set_DateTrialExpire(DateTime.UtcNow.AddDays(-installDaysAgo));
        // No licence is loaded, so validity comes from the trial date alone.
        LicenceValidityInfo info = licManager.Get_ValidityInfo();
        Assert.Equal(allowSigning, info.Get_AllowSignning());
        Assert.Equal(!allowSigning, info.Get_IsTrialExpired());
    }

    [Fact]
    public void LicenceNotIssuedByLicenceCA_IsRefused()
    {
        using var key = RSA.Create(2048);
        // Self-signed, so the certificate is not issued by the licence CA even though the subject
        // looks like a product licence.
        var req = new CertificateRequest("CN=Zakaznik, OU=PDF Signer Pro, O=Cizi", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        // A licence file is the base64 text of the DER certificate, in ASCII.
        var licFile = new MemoryStream(Encoding.ASCII.GetBytes(Convert.ToBase64String(cert.RawData)));

        var licManager = new LicenceManager();
        licManager.LoadLicence(licFile);
        licManager.ValidateLicence();
        LicenceValidityInfo info = licManager.Get_ValidityInfo();

        Assert.False(info.IsTrial);
        // The certificate itself is in date (IsValid), but it is not compatible with the app, and
        // that alone refuses signing.
        Assert.True(info.IsValid);
        Assert.False(info.IsCompatibleWithApp);
        Assert.False(info.Get_AllowSignning());
        Assert.False(info.IsLicenceType(eLicenceType.PDFSignerPlusPro));
        // Text that is not base64 makes LoadLicence throw; the failure is not stored as licence
        // state.
        Assert.Throws<FormatException>(() => licManager.LoadLicence(new MemoryStream(Encoding.ASCII.GetBytes("neni base64"))));
    }

    /// <summary>
    /// An incompatible or expired licence acts as None whatever type is written in it. Type None
    /// never allows signing, even when compatible and in date.
    /// </summary>
    [Theory]
    [InlineData(eLicenceType.PdfSignerPlus, true, 365, true, eLicenceType.PdfSignerPlus)]
    [InlineData(eLicenceType.PDFSignerPlusPro, true, 365, true, eLicenceType.PDFSignerPlusPro)]
    [InlineData(eLicenceType.PDFSignerPlusPro, false, 365, false, eLicenceType.None)]
    [InlineData(eLicenceType.PDFSignerPlusPro, true, -1, false, eLicenceType.None)]
    [InlineData(eLicenceType.None, true, 365, false, eLicenceType.None)]
    public void LicenceType_GatesAsWritten(eLicenceType type, bool compatible, int validDays, bool allowSigning, eLicenceType actsAs)
    {
        var info = LicenceManagerFake.Factory_Lic(type, compatible, DateTime.Now.AddYears(-1), DateTime.Now.AddDays(validDays)).Get_ValidityInfo();
        Assert.Equal(allowSigning, info.Get_AllowSignning());
        Assert.True(info.IsLicenceType(actsAs));
        // App.OnStartup: profily verze Pro se doplní pro základní licenci a trial
        Assert.Equal(actsAs == eLicenceType.PdfSignerPlus, info.IsLicenceType(eLicenceType.PdfSignerPlus) || info.IsTrial);
    }
}
