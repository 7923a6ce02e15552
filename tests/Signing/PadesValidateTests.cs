using System;
using System.IO;
using System.Linq;
using System.Text;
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
        {
            byte[] data = File.ReadAllBytes(pdf);
            int i = data.AsSpan().IndexOf(Encoding.ASCII.GetBytes("iTextSharp"));
            data[i] = (byte)'X';
            File.WriteAllBytes(pdf, data);
        }

        var results = new PadesValidator().Validate(pdf, null, new ValidateSettingsVO());

        var r = Assert.Single(results);
        Assert.Equal(!changeByte, r.IsValid);
        Assert.Equal("Jan Novák", r.SigningCert.SubjectName.CommonName);
        Assert.NotEmpty(r.CertValidResults);
    }
}
