using System;
using System.Diagnostics;
using System.IO;
using RENBERA.Tests.Signing;
using Xunit;

namespace RENBERA.Tests.App;

/// <summary>Příkaz sign bez okna, jak ho spouští README: dotnet exec s headless.runtimeconfig.json, program z výstupu RENBERA.PDFSignerPlus.</summary>
public class StartupTests
{
    static readonly string Root = FindRoot(AppContext.BaseDirectory);
    // bin/<konfigurace>/net10.0-windows/ testů odpovídá výstupu programu
    static readonly string Program = Path.Combine(Root, "RENBERA.PDFSignerPlus", Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory), "RENBERA.PDFSignerPlus.dll");

    static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "RENBERA.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir));

    internal static (int exitCode, string output) RunAsReadme(string args, string startupHook = null)
    {
        var psi = new ProcessStartInfo("dotnet", $"exec --runtimeconfig \"{Path.Combine(Root, "RENBERA.PDFSignerPlus", "headless.runtimeconfig.json")}\" \"{Program}\" {args}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        if (startupHook != null)
            psi.Environment["DOTNET_STARTUP_HOOKS"] = startupHook;
        using var p = Process.Start(psi);
        string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, text);
    }

    [Theory]
    [InlineData("sign -f a.pdf -c a.pfx", 1, "Licence for console signing is not valid")]
    [InlineData("sign -c a.pfx", 1, "'f:fileName' is required")]
    [InlineData("sign -h", 0, "--CertFingerPrint")]
    public void Sign_RefusalsAndHelp(string args, int exitCode, string output)
    {
        var (code, text) = RunAsReadme(args);

        Assert.Equal(exitCode, code);
        Assert.Contains(output, text);
    }

    /// <summary>
    /// XAdES profilem verze Pro z prvního startu: System.Security.Cryptography.Xml musí být ve výstupu programu
    /// (headless nemá Microsoft.WindowsDesktop.App). Heslo -l testy neznají: StartupHook podepíše za jeho kontrolou.
    /// </summary>
    [Fact]
    public void Sign_XAdESProfileOnFirstStart_SignsFromProgramOutput()
    {
        using var pki = PkiServer.PkiServer.Start();
        string dir = AppTestEnv.NewDir(), xml = Path.Combine(dir, "doc.xml"), pfx = Path.Combine(dir, "signer.pfx");
        File.WriteAllText(xml, "<doc><a>1</a></doc>");
        File.WriteAllBytes(pfx, pki.IssueSignerPfx("CN=Jan Novák", "pass"));

        // v Debug má program nastavení vedle sebe (ProfileSettings.Set_DefaultRootProfileFolder): první start bez nich
        string settings = Path.Combine(Path.GetDirectoryName(Program), "Renbera"), aside = settings + "-" + Guid.NewGuid().ToString("N");
        if (Directory.Exists(settings))
            Directory.Move(settings, aside);
        int code;
        string text;
        try
        {
            (code, text) = RunAsReadme($"sign -f \"{xml}\" -c \"{pfx}\" --CertFileNamePass pass -p \"XAdES - základní podpis\"", typeof(StartupHook).Assembly.Location);
        }
        finally
        {
            if (Directory.Exists(settings))
                Directory.Delete(settings, true);
            if (Directory.Exists(aside))
                Directory.Move(aside, settings);
        }

        Assert.True(code == 0, text);
        Assert.Equal(1, XadesTests.VerifyAll(xml)); // obalující podpis nahradí soubor
    }
}
