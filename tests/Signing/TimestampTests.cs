using System;
using System.Formats.Asn1;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Common.Settings;
using RENBERA.Signing.Tools;
using Xunit;
using Timestamper = RENBERA.Signing.Sign.MessageTimestamper.MessageTimestamper;
using TimestamperSettings = RENBERA.Signing.Sign.MessageTimestamper.Settings.Settings;

namespace RENBERA.Tests.Signing;

/// <summary>Společné pro testy podepisování: podpisový certifikát z lokální PKI a nastavení TSA.</summary>
internal static class SigningPki
{
    public static nsoftware.SecureBlackbox.Certificate IssueCert(PkiServer.PkiServer pki, string subject = "CN=Test")
    {
        // Each call writes a new uniquely named PFX file, loaded with the same password it was
        // issued with.
        string pfx = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pfx");
        File.WriteAllBytes(pfx, pki.IssueSignerPfx(subject, "pass"));
        return new nsoftware.SecureBlackbox.Certificate(pfx, "pass");
    }

    public static TSP_Settings Tsp(string url, bool login = false)
    {
        // Name and password are always filled; LoginType alone decides whether NamePass login is
        // used.
        return new TSP_Settings { IncludeTSP = true, TSP_Url = url, TSP_HashAlgorithm = TSP_Settings.eHashAlgorithm.SHA256,
            LoginType = login ? TSP_Settings.eTSPLoginType.NamePass : TSP_Settings.eTSPLoginType.None, TSP_Login = "user", TSP_Pass = "pwd" };
    }

    /// <summary>Port na 127.0.0.1, na kterém nic neposlouchá.</summary>
    public static int FreePort()
    {
        // Port 0 lets the system choose a free port; the listener is stopped again so nothing
        // answers on it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}

public class TimestampTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Timestamp_File_WritesGrantedTsr(bool login)
    {
        using var pki = PkiServer.PkiServer.Start();
        // The input hash is SHA384, so the token must carry the SHA384 of the same bytes.
        var settings = new TimestamperSettings { HashAlgorithm = TimestamperSettings.eHashAlgorithm.SHA384, TSP_Settings = SigningPki.Tsp(pki.TsaUrl, login) };
        var mts = new Timestamper(settings);
        byte[] hash = mts.ComputeInputHash(new MemoryStream(new byte[] { 1, 2, 3 }));
        var tsr = new MemoryStream();

        mts.Timestamp(hash, tsr);

        Assert.Equal(ParseTSAResponse.eStatus.Granted, ParseTSAResponse.Parse(tsr.ToArray()).Status);
        // TimeStampResp is a sequence of the status and then the token; the status sequence is
        // skipped to reach the token.
        AsnReader resp = new AsnReader(tsr.ToArray(), AsnEncodingRules.BER).ReadSequence();
        resp.ReadSequence();
        Assert.True(Rfc3161TimestampToken.TryDecode(resp.ReadEncodedValue(), out var token, out _));
        Assert.Equal(SHA384.HashData(new byte[] { 1, 2, 3 }), token.TokenInfo.GetMessageHash().ToArray());
        Assert.True(token.VerifySignatureForHash(hash, HashAlgorithmName.SHA384, out _, new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(pki.TsaCert)));
    }

    [Fact]
    public void Timestamp_ClosedPort_FailsWithLoggedError()
    {
        var log = new BaseLog();
        var mts = new Timestamper(new TimestamperSettings { TSP_Settings = SigningPki.Tsp($"http://127.0.0.1:{SigningPki.FreePort()}/tsa") }, log);
        var started = DateTime.UtcNow;

        Assert.ThrowsAny<Exception>(() => mts.Timestamp(new byte[32], new MemoryStream()));

        Assert.Contains("Fail TSP request", log.GetLog_AsString());
        // A refused connection must fail within 20 seconds rather than waiting on a long timeout.
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(20));
    }

    [Fact]
    public void ParseTSAResponse_Rejection_ReadsFailInfoAndText()
    {
        // TimeStampResp { PKIStatusInfo { rejection(2), ["bad alg"], failInfo badAlg (bit 0) } }
        var w = new AsnWriter(AsnEncodingRules.DER);
        using (w.PushSequence())
        using (w.PushSequence())
        {
            // Status 2 is rejection.
            w.WriteInteger(2);
            using (w.PushSequence())
                w.WriteCharacterString(UniversalTagNumber.UTF8String, "bad alg");
            // One byte 0x80 with 7 unused bits leaves only bit 0 set, which is badAlg and gives
            // the bit string "1".
            w.WriteBitString(new byte[] { 0x80 }, 7);
        }

        var r = ParseTSAResponse.Parse(w.Encode());

        Assert.Equal(ParseTSAResponse.eStatus.Rejection, r.Status);
        Assert.Equal(ParseTSAResponse.eFailInfo.BadAlg, r.FailInfo);
        Assert.Equal("1", r.FailInfo_BitString);
        Assert.Equal("bad alg", r.StatusString);
    }
}
