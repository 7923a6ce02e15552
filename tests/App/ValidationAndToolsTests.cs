using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using RENBERA.PDFSignerPlus.Classes.GemBox.PDF;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Classes.ValidateSigns;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models;
using RENBERA.Tests.Signing;
using Xunit;
using Result = RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models.ValidateSignature_Model.eValidationResult;

namespace RENBERA.Tests.App;

/// <summary>
/// Podepsané soubory ověřené jednou tak, jak je ověřuje seznam ověřených souborů: platný PAdES-T, tentýž se změněným
/// bajtem, nepodepsaný a podepsaný certifikátem, který byl pak odvolán.
/// </summary>
public sealed class ValidatedFiles : IDisposable
{
    public readonly PkiServer.PkiServer Pki = PkiServer.PkiServer.Start();
    public readonly string[] Files;
    public readonly List<ValidateFileData_Model> Results;
    public readonly List<string> FileEvents = new List<string>();
    public readonly List<(int Index, int Total, string Subject)> SigEvents = new List<(int, int, string)>();

    public ValidatedFiles()
    {
        string valid = PadesEnv.MakePdf((595, 842, 0));
        PadesEnv.Signer(PadesEnv.Settings(Pki.TsaUrl)).Sign(valid, PadesEnv.Cert(Pki));
        string changed = Path.ChangeExtension(valid, ".changed.pdf");
        File.Copy(valid, changed);
        PadesEnv.ChangeByte(changed);
        string revoked = PadesEnv.MakePdf((595, 842, 0));
        PadesEnv.SignThenRevoke(Pki, revoked);
        Files = new[] { valid, changed, PadesEnv.MakePdf((595, 842, 0)), revoked };

        var validator = new ValidateFilesWithSigns();
        validator.EventProgressValidateFileBefore += (s, e) => FileEvents.Add(e.FileName);
        validator.EventProgressValidateSigBefore += (s, e) => SigEvents.Add((e.Index, e.Total, e.SigCert.Subject));
        Results = validator.Run(Files);
    }

    public void Dispose() => Pki.Dispose();
}

/// <summary>Ověření podpisů s PDF protokolem a nástroje PDF (sloučení, rozdělení, obrázky stránek).</summary>
[Collection("AppSettings")]
public class ValidationAndToolsTests : IClassFixture<ValidatedFiles>
{
    readonly ValidatedFiles _v;

    public ValidationAndToolsTests(ValidatedFiles v) => _v = v;

    /// <summary>PDF se stránkami (MediaBox od left, bottom; šířka, výška; otočení).</summary>
    static string MakePdf(params (double Left, double Bottom, double W, double H, int Rotate)[] pages)
    {
        using var doc = new PdfDocument();
        foreach (var p in pages)
        {
            var page = doc.AddPage();
            page.MediaBox = new PdfRectangle(new XPoint(p.Left, p.Bottom), new XPoint(p.Left + p.W, p.Bottom + p.H));
            page.Rotate = p.Rotate;
        }
        string file = Path.Combine(AppTestEnv.NewDir(), "in.pdf");
        doc.Save(file);
        return file;
    }

    static double[] PageWidths(string file)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import);
        return doc.Pages.Cast<PdfPage>().Select(x => x.MediaBox.Width).ToArray();
    }

    [Fact]
    public void ValidateFiles_ValidChangedUnsignedRevoked_ModelsAndProgress()
    {
        var r = _v.Results;
        Assert.Equal(_v.Files, _v.FileEvents);
        Assert.Equal(new[] { (0, 1), (0, 1), (0, 1) }, _v.SigEvents.Select(x => (x.Index, x.Total)));
        Assert.Equal(new[] { true, true, true, true }, r.Select(x => x.ValidationSuccess));
        Assert.Equal(new[] { 1, 1, 0, 1 }, r.Select(x => x.Signatures.Count));
        Assert.All(r, x => Assert.Equal(ValidateFileData_Model.eFileTypes.PDF, x.FileType));

        var ok = r[0].Signatures[0];
        Assert.Equal(Path.GetFileName(_v.Files[0]), r[0].FileName);
        Assert.Equal((Result.Valid, "Jan Novák", false), (ok.ValidationResult, ok.SignatureName, ok.ClrOrOcspWasRewoked));
        Assert.Contains("CN=Jan Novák", ok.SignCertSubject);
        Assert.Equal((true, false, _v.Pki.TsaCert.Subject), (ok.HasTSP, ok.SignatureTimeIsfromPC, ok.TSPCN));
        Assert.InRange(ok.SignatureTime, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
        Assert.Equal(("SHA256", "RSA", 2048), (ok.TypeHashDocument, ok.KeyType, ok.KeyTypeSize));
        Assert.Equal(ValidateSignature_Model.eSignatureType.PadesT, ok.SignatureType);
        Assert.True(ok.SigValidFrom < DateTime.UtcNow && ok.SigValidTo > DateTime.UtcNow.AddYears(1));
        Assert.NotEmpty(ok.SignCertRawPem);

        Assert.Equal(Result.Invalid, r[1].Signatures[0].ValidationResult);
        var revoked = r[3].Signatures[0];
        Assert.Equal(("Odvolaný", true, false, ValidateSignature_Model.eSignatureType.Pades),
            (revoked.SignatureName, revoked.ClrOrOcspWasRewoked, revoked.HasTSP, revoked.SignatureType));
    }

    /// <summary>Soubor s časovým razítkem dokumentu se neověřuje; nečitelný soubor je neúspěch; CancelRun zastaví před dalším souborem.</summary>
    [Fact]
    public void ValidateFiles_DocumentTimestampBrokenFile_AndCancel()
    {
        string lta = PadesEnv.MakePdf((595, 842, 0));
        var sign = PadesEnv.Signer(PadesEnv.Settings(_v.Pki.TsaUrl));
        sign.Sign(lta, PadesEnv.Cert(_v.Pki));
        sign.AddDocumentTimestampData(lta, false, false);
        string broken = Path.Combine(AppTestEnv.NewDir(), "broken.txt");
        File.WriteAllText(broken, "not a pdf");

        var r = new ValidateFilesWithSigns().Run(new[] { lta, broken });

        Assert.Equal((false, true), (r[0].ValidationSuccess, r[0].ValidationWithDocumentTimestampNotSupported));
        Assert.Equal((false, ValidateFileData_Model.eFileTypes.Other), (r[1].ValidationSuccess, r[1].FileType));

        var validator = new ValidateFilesWithSigns();
        validator.EventProgressValidateFileBefore += (s, e) => validator.CancelRun();
        Assert.Single(validator.Run(new[] { broken, lta }));
    }

    [Fact]
    public void ValidationReport_HoldsRowsAndResultOfEachSignature()
    {
        var signatures = _v.Results.SelectMany(x => x.Signatures).ToList();
        var ms = new MemoryStream();

        GeneratePDF.Generate(signatures, ms);

        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var reader = new iTextSharp.text.pdf.PdfReader(ms.ToArray());
        string text = string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(i => Encoding.GetEncoding(1250).GetString(reader.GetPageContent(i)))).Replace("\\(", "(").Replace("\\)", ")");
        var ok = signatures[0];
        Assert.Equal(new[] { 2, 1 }, new[] { "Výsledek ověření | Platný", "Výsledek ověření | Neplatný" }.Select(x => text.Split(x).Length - 1));
        Assert.Equal(3, text.Split("Formát podpisu | PAdES").Length - 1);
        foreach (string row in new[] { "Certifikát | " + ok.SignCertSubject, "Časové razítko | " + ok.TSPCN, "Klíč | RSA (2048bit)", "HASH dokumentu | SHA256",
            "Datum podpisu | " + ok.SignatureTime.ToLocalTime().ToShortDateString(), "Typ el. podpisu/ el. pečetě | Elektronic" })
            Assert.Contains(row, text);
    }

    [Fact]
    public void Merge_ThreePdfs_PagesInOrder_ProgressPerFile()
    {
        string[] files = { MakePdf((0, 0, 100, 500, 0)), MakePdf((0, 0, 200, 500, 0), (0, 0, 210, 500, 0)), MakePdf((0, 0, 300, 500, 0), (0, 0, 310, 500, 0), (0, 0, 320, 500, 0)) };
        string output = Path.Combine(AppTestEnv.NewDir(), "Merge.pdf");
        var merge = new PDFMerge();
        var events = new List<string>();
        merge.EventProgressFileMerge += (s, e) => events.Add(e.FileName);

        merge.Run(files, output);

        Assert.Equal(new double[] { 100, 200, 210, 300, 310, 320 }, PageWidths(output));
        Assert.Equal(files, events);
        Assert.Equal(new[] { 1, 2, 3 }, files.Select(PdfInfo.PagesCount));
    }

    /// <summary>Ne-PDF nebo chybějící vstup: výjimka se jménem souboru, nic se nezapíše; CancelRun zastaví před dalším souborem.</summary>
    [Fact]
    public void Merge_BadInput_Throws_Cancel_WritesNothing()
    {
        string dir = AppTestEnv.NewDir();
        string text = Path.Combine(dir, "a.txt");
        File.WriteAllText(text, "not a pdf");
        string pdf = MakePdf((0, 0, 100, 500, 0));
        string output = Path.Combine(dir, "Merge.pdf");

        foreach (string bad in new[] { text, Path.Combine(dir, "missing.pdf") })
            Assert.Contains(bad, Assert.ThrowsAny<Exception>(() => new PDFMerge().Run(new[] { pdf, bad }, output)).Message);
        var merge = new PDFMerge();
        int events = 0;
        merge.EventProgressFileMerge += (s, e) => { events++; merge.CancelRun(); };
        merge.Run(new[] { pdf, pdf }, output);

        Assert.Equal(1, events);
        Assert.False(File.Exists(output));
    }

    [Fact]
    public void Split_ThreePages_OneFilePerPage_BrokenInputFails()
    {
        string input = MakePdf((0, 0, 100, 500, 0), (0, 0, 200, 500, 0), (0, 0, 300, 500, 0));
        string dest = AppTestEnv.NewDir();
        var splitter = new PdfSplitter();
        var events = new List<(int, int)>();
        splitter.EventProgressFileConvert += (s, e) => events.Add((e.Page, e.Total));

        var results = splitter.Run(input, dest);

        Assert.All(results, x => Assert.True(x.Success));
        Assert.Equal(new[] { "in_1.pdf", "in_2.pdf", "in_3.pdf" }, results.Select(x => Path.GetFileName(x.File)));
        Assert.Equal(new[] { 100.0, 200, 300 }, results.Select(x => Assert.Single(PageWidths(x.File))));
        Assert.Equal(new[] { (1, 3), (2, 3), (3, 3) }, events);

        string broken = Path.Combine(dest, "broken.pdf");
        File.WriteAllText(broken, "%PDF-1.4 broken");
        var failed = Assert.Single(new PdfSplitter().Run(broken, dest));
        Assert.Equal((false, broken), (failed.Success, failed.File));
        Assert.NotEmpty(failed.Message);
    }

    /// <summary>MediaBox mimo 0,0 a otočená stránka: rozměry v mm a obrázek každé stránky v daném DPI (výchozí 128 i přes rozhraní).</summary>
    [Fact]
    public void PageInfoAndImages_MediaBoxOffsetAndRotation()
    {
        string file = MakePdf((-100, -50, 595, 842, 0), (0, 0, 595, 842, 90));
        IImageFromPdfGenerator generator = new ImageFromPdfGenerator(file);

        var infos = generator.Get_PageInfos(new[] { 1, 2 });
        var pages = generator.Get_PagesAll(144);
        using var defaultDpi = generator.Get_Page(1);

        Assert.Equal(2, generator.Get_PageCount());
        Assert.Equal(new[] { (595, 842, 210f, 298f), (842, 595, 298f, 210f) }, infos.Select(x => (x.PixelWidth, x.PixelHeight, x.MMWidth, x.MMHeight)));
        Assert.Equal(new[] { (1, 1190, 1684), (2, 1684, 1190) }, pages.Select(x => (x.pageNumber, PngSize(x.stream).W, PngSize(x.stream).H)));
        Assert.Equal((1058, 1497), PngSize(defaultDpi));
    }

    static (int W, int H) PngSize(Stream png)
    {
        var header = new byte[24];
        png.Position = 0;
        png.ReadExactly(header);
        return (System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
    }
}
