using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.Enums.PDFSign;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;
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
            // SetPageSize only affects the next page, so it is called before NewPage.
            doc.SetPageSize(new Rectangle(p.W, p.H));
            doc.NewPage();
            doc.Add(new Paragraph("Strana"));
        }
        doc.Close();
        // Pages are generated without rotation. /Rotate is written afterwards through a stamper,
        // one value per page in the given order.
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
        // A non-zero result means the PFX did not load, and the test must not go on with an empty
        // certificate.
        Assert.Equal(0, cert.LoadFromFileAuto(pfx, "pass"));
        return cert;
    }

    public static SignSettings Settings(string tsaUrl = null)
    {
        var s = new SignSettings();
        // With no TSA URL, timestamping is off and the signature stays at level B.
        s.TSP_Settings.IncludeTSP = tsaUrl != null;
        s.TSP_Settings.TSP_Url = tsaUrl;
        return s;
    }

    public static PDFSign Signer(SignSettings s)
    {
        return new PDFSign(s, new PDFLog(), new CertValidationLog());
    }

    /// <summary>Podepíše PDF (PAdES-B) certifikátem "CN=Odvolaný" z lokální PKI a certifikát pak odvolá.</summary>
    public static void SignThenRevoke(PkiServer.PkiServer pki, string pdf, bool qualified = false)
    {
        string pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
        File.WriteAllBytes(pfx, pki.IssueSignerPfx("CN=Odvolaný", "pass", qualified));
        var cert = new TElX509Certificate();
        cert.LoadFromFileAuto(pfx, "pass");
        // Revocation comes only after signing, so the signature was made while the certificate was
        // still good.
        Signer(Settings()).Sign(pdf, cert);
        pki.Revoke(X509CertificateLoader.LoadPkcs12FromFile(pfx, "pass"));
    }

    /// <summary>Obsahuje některý (rozbalený) stream PDF daný text (Latin-1)?</summary>
    public static bool HasText(string file, string text)
    {
        // Only stream objects are searched, after GetStreamBytes decodes their filters, so text
        // inside compressed content streams is found.
        var reader = new PdfReader(file);
        byte[] wanted = System.Text.Encoding.Latin1.GetBytes(text);
        // Object numbers start at 1, because object 0 heads the free list.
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

    /// <summary>Změní jeden bajt podepsaných dat (v Producer).</summary>
    public static void ChangeByte(string file)
    {
        byte[] data = File.ReadAllBytes(file);
        // The first "iTextSharp" occurrence loses one byte to 'X'. That byte lies inside the
        // signed range, so the signature must stop validating.
        data[data.AsSpan().IndexOf(System.Text.Encoding.ASCII.GetBytes("iTextSharp"))] = (byte)'X';
        File.WriteAllBytes(file, data);
    }

    public static double[] WidgetRect(string file, int index)
    {
        using var fs = File.OpenRead(file);
        using var doc = new SBPDF.TElPDFDocument();
        doc.Open(fs);
        // WidgetRect is (left, bottom, right, top) in unrotated page points; the rotation tests
        // below depend on that order.
        return doc.Signatures[index].WidgetRect;
    }

    /// <summary>Podpisy souboru: (pokrývá celý soubor, sedí na data, je razítko dokumentu).</summary>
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

        // The only signature is also the last revision, so it covers the whole file.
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
        // Millimetres convert at 72/25.4 points: 20 mm is about 56.7 pt from the left, and 30 mm
        // is about 85.0 pt below the top at 842, giving a top edge near 757.0.
        Assert.Equal(20 * 72 / 25.4, r[0], 1);
        Assert.Equal(842 - 30 * 72 / 25.4, r[3], 1);
        // Only the part before the accented letter is matched; "(" opens the PDF literal string
        // that holds the name.
        Assert.True(PadesEnv.HasText(pdf, "(Jan Nov"));
        // UseTitle on the organization line adds the "O = " label before the value.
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

        // The order matters. A timestamped signature comes first, then revocation data in the DSS,
        // then a document timestamp over that DSS. After these steps the first signature no longer
        // covers the whole file.
        sign.Sign(pdf, PadesEnv.Cert(pki));
        sign.AddRevocationData(pdf, true, true);
        sign.AddDocumentTimestampData(pdf, false, true);

        Assert.Equal(new[] { (false, true, false), (true, true, true) }, PadesEnv.Read(pdf));
        Assert.Equal(new[] { PDFSign.eSignatureLayout.PDFSignature, PDFSign.eSignatureLayout.DocumentTsp }, sign.GetSignatureLayout(pdf));
        using var fs = File.OpenRead(pdf);
        using var doc = new SBPDF.TElPDFDocument();
        doc.Open(fs);
        // The signature itself keeps exactly one timestamp; the later steps must not add one to
        // it.
        Assert.Equal(1, ((SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)doc.Signatures[0].Handler).TimestampCount);
        Assert.True(doc.DSS.OCSPResponses.Count >= 2); // podepisující a TSA (pro razítko dokumentu znovu, liší-li se odpověď)
        Assert.True(doc.DSS.Certificates.Count >= 3);
    }

    /// <summary>Druhý podpis na stejné místo se posune od horního rohu dolů (ve směru čtení), od spodního nahoru, mimo první a uvnitř stránky.</summary>
    [Theory]
    [InlineData(595, 842, 0, SignLook_Position.RelativeCorner.LeftTop)]
    [InlineData(595, 842, 90, SignLook_Position.RelativeCorner.LeftTop)]
    [InlineData(595, 842, 0, SignLook_Position.RelativeCorner.LeftBottom)]
    public void Sign_AlreadySigned_BothVerify(float w, float h, int rotate, SignLook_Position.RelativeCorner corner)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((w, h, rotate));
        var settings = PadesEnv.Settings();
        settings.SignLook = PadesEnv.Visible(corner, 0, 0);

        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki));
        // The second signer asks for the same corner and offset, so the placement logic has to
        // move its box clear of the first.
        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki, "CN=Druhý"), true);

        Assert.Equal(new[] { (false, true, false), (true, true, false) }, PadesEnv.Read(pdf));
        double[] first = PadesEnv.WidgetRect(pdf, 0), second = PadesEnv.WidgetRect(pdf, 1);
        // dolů na zobrazené stránce: bez otočení menší y, otočené o 90° větší x
        if (corner == SignLook_Position.RelativeCorner.LeftBottom)
            Assert.True(second[1] >= first[3], "druhý podpis nad prvním");
        else
            Assert.True(rotate == 0 ? second[3] <= first[1] : second[0] >= first[2], "druhý podpis pod prvním");
        // Widget rectangles are in unrotated coordinates, so the bounds are w and h whatever the
        // rotation.
        Assert.True(second[0] >= 0 && second[1] >= 0 && second[2] <= w && second[3] <= h, "uvnitř stránky");
    }

    /// <summary>Roh LeftTop (20 mm, 30 mm) tak, jak stránku vidí čtenář, na stránkách různých rozměrů a otočení.</summary>
    [Theory]
    [InlineData(595, 842, 0)]
    [InlineData(420, 595, 90)]
    [InlineData(595, 842, 180)]
    [InlineData(842, 595, 270)]
    public void Sign_Visible_CornerOnRotatedPage(float w, float h, int rotate)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((w, h, rotate));
        var settings = PadesEnv.Settings();
        settings.SignLook = PadesEnv.Visible(SignLook_Position.RelativeCorner.LeftTop, 20, 30);

        PadesEnv.Signer(settings).Sign(pdf, PadesEnv.Cert(pki));

        // 20 mm is about 56.7 pt and 30 mm about 85.0 pt, measured from the corner the reader sees
        // as top-left.
        double x = 20 * 72 / 25.4, y = 30 * 72 / 25.4;
        double[] r = PadesEnv.WidgetRect(pdf, 0);
        // (levý okraj, horní okraj) podpisu v neotočených souřadnicích stránky
        var expected = rotate switch { 0 => (r[0], r[3], x, h - y), 90 => (r[1], r[0], x, y), 180 => (r[2], r[1], w - x, y), _ => (r[3], r[2], h - x, w - y) };
        Assert.Equal(expected.Item3, expected.Item1, 1);
        Assert.Equal(expected.Item4, expected.Item2, 1);
    }

    /// <summary>Obrázek a text se nepřekrývají a oba leží v rozměru podpisu.</summary>
    [Theory]
    [InlineData(SignatureSizeCalculator.eImagePosition.Top)]
    [InlineData(SignatureSizeCalculator.eImagePosition.Down)]
    [InlineData(SignatureSizeCalculator.eImagePosition.Left)]
    [InlineData(SignatureSizeCalculator.eImagePosition.Right)]
    public void SignatureSizeCalculator_ImageBesideText(SignatureSizeCalculator.eImagePosition position)
    {
        // The text area is 120×40 and the image 100×100. On every side the combined size must hold
        // both areas.
        var sc = SignatureSizeCalculator.Compute(true, new TextAreaDimension(new Dimension_TD(120, 40), true, true), new Dimension_TD(100, 100), position);

        Area_TD t = sc.TextArea, i = sc.ImageArea;
        // Rectangles overlap only on strict inequality, so areas that merely touch at an edge
        // still pass.
        bool overlap = t.OffsetX < i.OffsetX + i.Width && i.OffsetX < t.OffsetX + t.Width && t.OffsetY < i.OffsetY + i.Height && i.OffsetY < t.OffsetY + t.Height;
        Assert.False(overlap);
        foreach (Area_TD a in new[] { t, i })
        {
            Assert.InRange(a.OffsetX + a.Width, 0, sc.SignatureDimension.Width);
            Assert.InRange(a.OffsetY + a.Height, 0, sc.SignatureDimension.Height);
        }
    }

    /// <summary>Data pro ověření: bez razítka nikdy, s razítkem až po minimálním odstupu.</summary>
    [Theory]
    [InlineData(false, 0, CanFillOcspCRL.NotEligible_MissingTSP)]
    [InlineData(true, 1, CanFillOcspCRL.NotEligible_TooEarly)]
    [InlineData(true, -1, CanFillOcspCRL.Eligible)]
    public void CanFillRevocationData_ByTimestampAge(bool withTsa, int minDistanceHours, CanFillOcspCRL expected)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var sign = PadesEnv.Signer(PadesEnv.Settings(withTsa ? pki.TsaUrl : null));
        sign.Sign(pdf, PadesEnv.Cert(pki));

        // A minimum distance of -1 h makes a just-made timestamp old enough. +1 h makes it too
        // early. Without a TSA, age is never checked.
        Assert.Equal(expected, sign.CanFillRevocationData(pdf, DateTime.UtcNow, TimeSpan.FromHours(minDistanceHours)));
    }

    /// <summary>Platnost dokumentu: bez podpisu žádná, jinak certifikát posledního razítka (bez razítka podpisu) minus tolerance.</summary>
    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(true, true)]
    public void Get_ValidTo_DateTime_FromLastTimestamp(bool signed, bool withTsa)
    {
        using var pki = PkiServer.PkiServer.Start();
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        var sign = PadesEnv.Signer(PadesEnv.Settings(withTsa ? pki.TsaUrl : null));
        var cert = PadesEnv.Cert(pki);
        if (signed)
            sign.Sign(pdf, cert);

        DateTime? validTo = sign.Get_ValidTo_DateTime(pdf, DateTime.UtcNow, TimeSpan.FromDays(1));

        // With a timestamp, the date comes from the TSA certificate's NotAfter; without one, from
        // the signing certificate's ValidTo. The one-day tolerance is subtracted in both cases.
        DateTime? expected = !signed ? null : (withTsa ? pki.TsaCert.NotAfter.ToUniversalTime() : cert.ValidTo) - TimeSpan.FromDays(1);
        Assert.Equal(expected.HasValue, validTo.HasValue);
        if (expected.HasValue)
            Assert.Equal(expected.Value, validTo.Value, TimeSpan.FromSeconds(1));
    }

    /// <summary>Data pro ověření do nepodepsaného souboru: trvalá chyba, soubor beze změny.</summary>
    [Fact]
    public void AddRevocationData_Unsigned_PermanentError()
    {
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        byte[] before = File.ReadAllBytes(pdf);

        var ex = Assert.Throws<PDFSignException>(() => PadesEnv.Signer(PadesEnv.Settings()).AddRevocationData(pdf, true, true));

        Assert.True(ex.IsPermanentException);
        // A permanent error must leave the file byte-identical, so nothing may be written before
        // the signature check.
        Assert.Equal(before, File.ReadAllBytes(pdf));
    }
}
