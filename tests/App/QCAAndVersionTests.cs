using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Tests.Signing;
using Xunit;

namespace RENBERA.Tests.App;

[Collection("AppSettings")]
public class QCAAndVersionTests
{
    [Fact]
    public void QCAManager_LoadsCZList_ReturnsFingerprintsAndSubjects()
    {
        QCAManager manager = QCAManager.Get_Default();
        // Reload replaces the whole list held by the shared default manager.
        manager.Reload(Helper_Folder_Files.Get_File_TSL_CZ());

        Assert.Equal(2, manager.Get_QCACerts().Length);
        // Colons are stripped and case is ignored, so the test holds whichever separator and case
        // the fingerprints use.
        Assert.Contains(manager.Get_FingerPrintsSHA256(), x => x.Replace(":", "").Equals("868E17FBB06261A0579350E455EC34D2E0754303CD33B73547600B9A861D9F50", StringComparison.OrdinalIgnoreCase));
        Assert.Contains(manager.Get_Subjects(), x => x.CommonName == "Stand-in Qualified CA 2");

        // stejný certifikát dvakrát v seznamu se načte jednou
        string xml = File.ReadAllText(Helper_Folder_Files.Get_File_TSL_CZ());
        // The body of the second certificate is overwritten with the first, so the list holds one
        // certificate twice.
        string cert = xml.Split("<tsl:X509Certificate>")[1].Split("</tsl:X509Certificate>")[0];
        manager.Reload(new MemoryStream(Encoding.UTF8.GetBytes(xml.Replace(xml.Split("<tsl:X509Certificate>")[2].Split("</tsl:X509Certificate>")[0], cert))));
        Assert.Single(manager.Get_QCACerts());
    }

    /// <summary>
    /// A one-shot HTTP server answers a single request, and the listener is disposed once the
    /// action completes.
    /// </summary>
    static async Task<T> WithVersionServer<T>(int status, string body, Func<Task<T>> action)
    {
        int port = SigningPki.FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The request is served only after the action sends it; the task is discarded.
        _ = Task.Run(async () =>
        {
            HttpListenerContext ctx = await listener.GetContextAsync();
            byte[] data = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            await ctx.Response.OutputStream.WriteAsync(data);
            ctx.Response.Close();
        });
        // Points the update URL at the local server before the action runs.
        AppContext.SetData("UrlForDownloadUpdate", $"http://127.0.0.1:{port}/version.xml");
        return await action();
    }

    [Theory]
    [InlineData("3.3.0", 1)]
    [InlineData("3.2.0", 0)]
    [InlineData("3.2", -1)]
    public async Task VersionCheck_TellsNewerFromSame(string served, int expectedSign)
    {
        string xml = $"<Version><CurrentVersion>{served}</CurrentVersion><LastCompatibleVersion>2.0.31</LastCompatibleVersion><Date>2026-01-01</Date><Link>http://127.0.0.1/setup.exe</Link><Note>Opravy</Note></Version>";
        VersionInfo info = await WithVersionServer(200, xml, () => VersionManager.Current.GetNewVersionInfoAsync());

        Assert.Equal(expectedSign, Math.Sign(info.CurrentVersion.CompareTo(VersionManager.Current.AppVersion)));
        Assert.Equal(("2.0.31", "Opravy"), (info.LastCompatible.ToString(), info.Note));
    }

    [Fact]
    public async Task VersionCheck_ServerError_ThrowsAndLogsToAppLogFolder()
    {
        // A 404 surfaces as HttpRequestException, yet the response body is still written to the
        // log.
        await Assert.ThrowsAsync<HttpRequestException>(() => WithVersionServer(404, "nenalezeno", () => VersionManager.Current.GetNewVersionInfoAsync()));

        string log = Path.Combine(AppTestEnv.Root, "Renbera", "PDFSigner+", "log", "global.log");
        Assert.Contains("nenalezeno", File.ReadAllText(log));
    }

    [Theory]
    [InlineData(200, "3.3.0", "new 3.3.0")]
    [InlineData(200, "3.2.0", "actual")]
    [InlineData(500, "3.3.0", "error")]
    public async Task VersionChecker_CallsTheMatchingAnswer(int status, string served, string expected)
    {
        // The container must be set up before VersionChecker.Current is used.
        RENBERA.PDFSignerPlus.SimpleInjectorConfiguration.Init();
        string xml = $"<Version><CurrentVersion>{served}</CurrentVersion><LastCompatibleVersion>2.0.31</LastCompatibleVersion><Link>http://127.0.0.1/setup.exe</Link></Version>";
        string answer = null;
        await WithVersionServer(status, xml, async () =>
        {
            // Exactly one of the three callbacks runs. A server error goes to the error callback
            // instead of throwing.
            await VersionChecker.Current.CheckNewVersion(x => answer = "new " + x.CurrentVersion, () => answer = "actual", () => answer = "error");
            return 0;
        });

        Assert.Equal(expected, answer);
    }
}
