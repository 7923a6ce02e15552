using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using nsoftware.SecureBlackbox;
using RENBERA.Signing.Enums.PDFVerifier;
using RENBERA.Signing.Validation.Pades;
using RENBERA.Signing.Validation.Pades.VO;
using Xunit;

namespace RENBERA.Tests.Signing;

public class PadesValidateTests
{
    /// <summary>PadesValidator: dobrý soubor platný se signatářem; po změně jednoho bajtu (v Producer) neplatný.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PadesValidator_ValidOrChangedByte(bool changeByte)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        PadesEnv.Signer(PadesEnv.Settings(pki.TsaUrl)).Sign(pdf, PadesEnv.Cert(pki));
        if (changeByte)
            PadesEnv.ChangeByte(pdf);

        var results = new PadesValidator().Validate(pdf, null, new ValidateSettingsVO());

        var r = Assert.Single(results);
        Assert.Equal(!changeByte, r.IsValid);
        Assert.Equal("Jan Novák", r.SigningCert.SubjectName.CommonName);
        Assert.NotEmpty(r.CertValidResults);
    }

    /// <summary>PadesValidatorNew: PAdES-T platný se signatářem, razítkem, platností certifikátu a řetězci k důvěryhodné CA z nastavení; po změně bajtu neplatný.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PadesValidatorNew_ValidOrChangedByte(bool changeByte)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var cert = PadesEnv.Cert(pki);
        PadesEnv.Signer(PadesEnv.Settings(pki.TsaUrl)).Sign(pdf, cert);
        if (changeByte)
            PadesEnv.ChangeByte(pdf);
        var progress = new List<(int, int, string)>();
        var settings = new ValidateSettingsVO();
        var ca = new SBX509.TElX509Certificate();
        ca.LoadFromBuffer(pki.CaCert.RawData);
        ((SBCustomCertStorage.TElMemoryCertStorage)settings.TrustedCerts).Add(ca, false);

        using var results = new PadesValidatorNew(new PadesValidatorNewSettings())
            .Validate(pdf, null, settings, p => progress.Add((p.index, p.total, p.sigCert.Subject)));

        Assert.Equal(ValidationResults.ResultState.OK, results.GlobalResultState);
        var r = Assert.Single(results.ValidResults);
        Assert.Equal(!changeByte, r.IsValid);
        Assert.Equal(new[] { (0, 1, r.SigningCertNew.Subject) }, progress);
        Assert.Contains("CN=Jan Novák", r.SigningCertNew.Subject);
        Assert.Equal(cert.ValidTo, DateTime.Parse(r.SigningCertNew.ValidTo, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal), TimeSpan.FromSeconds(1));
        Assert.True(r.HasTSP);
        Assert.False(r.IsSignedTimeFromPC);
        Assert.Equal(pki.TsaCert.Subject, r.TSPCertNew.Subject);
        Assert.InRange(r.SignedTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
        Assert.Equal((PDFSignatureTypes.pstPAdES, PAdESSignatureLevels.paslBaselineT, "SHA256"), (r.SignatureTypeNew, r.SignatureLevelNew, r.SignatureHash));
        Assert.Equal(2, r.CertValidResultsNew.Length);
        // řetězce končí u CA z nastavení (TrustedCerts)
        Assert.All(r.CertValidResultsNew, x => Assert.Equal(ChainValidities.cvtValid, x.ChainValidity));
        Assert.DoesNotContain(r.CertValidResultsNew[0].ChainValidityReasons, x => x == ChainValidationReasons.RevokedCert_Ocsp || x == ChainValidationReasons.RevokedCert_Clr);
    }

    /// <summary>Odvolaný kvalifikovaný certifikát: podpis sedí, řetězec hlásí odvolání z OCSP a kvalifikaci.</summary>
    [Fact]
    public void PadesValidatorNew_RevokedQualifiedSigner_ReportsOcspRevocation()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        PadesEnv.SignThenRevoke(pki, pdf, true);

        using var results = new PadesValidatorNew(new PadesValidatorNewSettings()).Validate(pdf, null, new ValidateSettingsVO(), null);

        var r = Assert.Single(results.ValidResults);
        Assert.True(r.IsValid);
        Assert.Equal((false, true, PAdESSignatureLevels.paslBaselineB), (r.HasTSP, r.IsSignedTimeFromPC, r.SignatureLevelNew));
        var chain = Assert.Single(r.CertValidResultsNew);
        Assert.Contains(ChainValidationReasons.RevokedCert_Ocsp, chain.ChainValidityReasons);
        Assert.Equal(ChainValidities.cvtInvalid, chain.ChainValidity);
        Assert.True(chain.IsQualified);
    }

    /// <summary>PAdES-LTA: podpis s daty pro ověření (LTV) a časové razítko dokumentu, obojí platné.</summary>
    [Fact]
    public void PadesValidatorNew_LtaFile_HasDocumentTimestamp()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var sign = PadesEnv.Signer(PadesEnv.Settings(pki.TsaUrl));
        sign.Sign(pdf, PadesEnv.Cert(pki));
        sign.AddRevocationData(pdf, true, false);
        sign.AddDocumentTimestampData(pdf, false, false);

        using var results = new PadesValidatorNew(new PadesValidatorNewSettings()).Validate(pdf, null, new ValidateSettingsVO(), null);

        Assert.Equal(ValidationResults.ResultState.HasDocumentTimestamp, results.GlobalResultState);
        Assert.Equal(new[] { (true, PDFSignatureTypes.pstPAdES, PAdESSignatureLevels.paslLTV), (true, PDFSignatureTypes.pstDocumentTimestamp, PAdESSignatureLevels.paslUnknown) },
            results.ValidResults.Select(x => (x.IsValid, x.SignatureTypeNew, x.SignatureLevelNew)));
        Assert.Equal(pki.TsaCert.Subject, results.ValidResults[1].SigningCertNew.Subject);
    }
}
