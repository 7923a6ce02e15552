using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using SBX509;
using Xunit;

namespace RENBERA.Tests.Signing;

/// <summary>Společné pro testy PAdES: testovací PDF, certifikát z lokální PKI, nastavení podpisu.</summary>
internal static class PadesEnv
{
    /// <summary>PDF se stránkami (šířka, výška v bodech, otočení).</summary>
    public static string MakePdf(params (float W, float H, int Rotate)[] pages)
    {
        var ms = new MemoryStream();
        var doc = new Document(new Rectangle(pages[0].W, pages[0].H));
        PdfWriter.GetInstance(doc, ms);
        doc.Open();
        foreach (var p in pages)
        {
            doc.SetPageSize(new Rectangle(p.W, p.H));
            doc.NewPage();
            doc.Add(new Paragraph("Strana"));
        }
        doc.Close();
        var reader = new PdfReader(ms.ToArray());
        for (int i = 0; i < pages.Length; i++)
            reader.GetPageN(i + 1).Put(PdfName.Rotate, new PdfNumber(pages[i].Rotate));
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        using (var fs = File.Create(file))
            new PdfStamper(reader, fs).Close();
        return file;
    }

    public static TElX509Certificate Cert(PkiServer.PkiServer pki, string subject = "CN=Jan Novák, O=Firma s.r.o.")
    {
        string pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
        File.WriteAllBytes(pfx, pki.IssueSignerPfx(subject, "pass"));
        var cert = new TElX509Certificate();
        Assert.Equal(0, cert.LoadFromFileAuto(pfx, "pass"));
        return cert;
    }

    public static SignSettings Settings(string tsaUrl = null)
    {
        var s = new SignSettings();
        s.TSP_Settings.IncludeTSP = tsaUrl != null;
        s.TSP_Settings.TSP_Url = tsaUrl;
        return s;
    }

    public static PDFSign Signer(SignSettings s)
    {
        return new PDFSign(s, new PDFLog(), new CertValidationLog());
    }

    /// <summary>Obsahuje některý (rozbalený) stream PDF daný text (CP1250)?</summary>
    public static bool HasText(string file, string text)
    {
        var reader = new PdfReader(file);
        byte[] wanted = System.Text.Encoding.Latin1.GetBytes(text);
        for (int i = 1; i < reader.XrefSize; i++)
            if (reader.GetPdfObject(i) is PrStream st && PdfReader.GetStreamBytes(st).AsSpan().IndexOf(wanted) >= 0)
                return true;
        return false;
    }

    public static SignLook Visible(SignLook_Position.RelativeCorner corner, double x, double y)
    {
        return new SignLook
        {
            Visibility = true,
            Pages = { FirstPage = true },
            Position = { AutomaticWidth = true, AutomaticHeight = true, PositionRelativeTo = corner, RelativePositionXMM = x, RelativePositionYMM = y },
            Texts = new[] { new SignLook_Text { Key = SignLook_Text.eKey.CN, FontSize = 10 }, new SignLook_Text { Key = SignLook_Text.eKey.Organization, FontSize = 8, UseTitle = true } },
        };
    }

    public static double[] WidgetRect(string file, int index)
    {
        using var fs = File.OpenRead(file);
        using var doc = new SBPDF.TElPDFDocument();
        doc.Open(fs);
        return doc.Signatures[index].WidgetRect;
    }

    /// <summary>Podpisy souboru: (pokrývá celý soubor, sedí na data).</summary>
    public static (bool Whole, bool Valid, bool DocTs)[] Read(string file)
    {
        using var fs = File.OpenRead(file);
        using var doc = new SBPDF.TElPDFDocument();
        doc.Open(fs);
        return doc.Signatures.Select(x => (x.CoversWholeDocument, x.Validate(), x.IsDocumentTimestamp)).ToArray();
    }
}

public class PadesSignTests
{
    [Fact]
    public void Sign_Invisible_OneSignatureOverWholeFile()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        long before = new FileInfo(pdf).Length;

        PadesEnv.Signer(PadesEnv.Settings()).Sign(pdf, PadesEnv.Cert(pki));

        Assert.Equal(new[] { (true, true, false) }, PadesEnv.Read(pdf));
        Assert.True(new FileInfo(pdf).Length > before);
    }

    [Fact]
    public void Sign_Visible_TextFromCertAtCornerInMM()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var settings = PadesEnv.Settings();
        settings.SignLook = PadesEnv.Visible(SignLook_Position.RelativeCorner.LeftTop, 20, 30);

        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki));

        Assert.Equal(new[] { (true, true, false) }, PadesEnv.Read(pdf));
        double[] r = PadesEnv.WidgetRect(pdf, 0);
        Assert.Equal(20 * 72 / 25.4, r[0], 1);
        Assert.Equal(842 - 30 * 72 / 25.4, r[3], 1);
        Assert.True(PadesEnv.HasText(pdf, "(Jan Nov"));
        Assert.True(PadesEnv.HasText(pdf, "O = Firma s.r.o."));
    }

    [Fact]
    public void Sign_WithTsaThenLtThenLta_AllSignaturesVerify()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var settings = PadesEnv.Settings(pki.TsaUrl);
        settings.OcspCrlSettings.Init_MandatoryOCSPOnly();
        var sign = PadesEnv.Signer(settings);

        sign.Sign(pdf, PadesEnv.Cert(pki));
        sign.AddRevocationData(pdf, true, true);
        sign.AddDocumentTimestampData(pdf, false, true);

        Assert.Equal(new[] { (false, true, false), (true, true, true) }, PadesEnv.Read(pdf));
        Assert.Equal(new[] { PDFSign.eSignatureLayout.PDFSignature, PDFSign.eSignatureLayout.DocumentTsp }, sign.GetSignatureLayout(pdf));
        using var fs = File.OpenRead(pdf);
        using var doc = new SBPDF.TElPDFDocument();
        doc.Open(fs);
        Assert.Equal(1, ((SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)doc.Signatures[0].Handler).TimestampCount);
        Assert.NotEmpty(doc.DSS.OCSPResponses);
        Assert.True(doc.DSS.Certificates.Count >= 3);
    }

    [Fact]
    public void Sign_AlreadySigned_BothVerify()
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var settings = PadesEnv.Settings();
        settings.SignLook = PadesEnv.Visible(SignLook_Position.RelativeCorner.LeftBottom, 10, 10);

        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki));
        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki, "CN=Druhý"), true);

        Assert.Equal(new[] { (false, true, false), (true, true, false) }, PadesEnv.Read(pdf));
        double[] first = PadesEnv.WidgetRect(pdf, 0), second = PadesEnv.WidgetRect(pdf, 1);
        Assert.True(second[1] >= first[3] || second[3] <= first[1], "druhý podpis nepřekrývá první");
    }
}
