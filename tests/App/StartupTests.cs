using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RENBERA.Tests.App;

/// <summary>Příkaz sign bez okna, jak ho spouští README (dotnet exec s headless.runtimeconfig.json).</summary>
public class StartupTests
{
    [Theory]
    [InlineData("sign -f a.pdf -c a.pfx", 1, "Licence for console signing is not valid")]
    [InlineData("sign -c a.pfx", 1, "'f:fileName' is required")]
    [InlineData("sign -h", 0, "--CertFingerPrint")]
    public void Sign_RefusalsAndHelp(string args, int exitCode, string output)
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "RENBERA.slnx")))
            root = Path.GetDirectoryName(root);
        var psi = new ProcessStartInfo("dotnet", $"exec --runtimeconfig \"{Path.Combine(root, "003_PDFSigner", "headless.runtimeconfig.json")}\" \"{typeof(RENBERA.PDFSignerPlus.Startup).Assembly.Location}\" {args}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var p = Process.Start(psi);
        string text = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();

        Assert.Equal(exitCode, p.ExitCode);
        Assert.Contains(output, text);
    }
}
