using System.Linq;
using RENBERA.PDFSignerPlus.ViewModel;
using RENBERA.Signing;
using SBX509;
using Xunit;

namespace RENBERA.Tests.App;

public class SelectCertTests
{
    /// <summary>
    /// The fingerprint is set to the subject so that every certificate is distinct.
    /// </summary>
    static CustomCertInfo Cert(string subject, string issuer, bool privateKey, CustomCertInfo.SystemStore store)
        => new CustomCertInfo() { CertSHA256Fingerprint = subject, Subject = new TName() { CommonName = subject }, Issuer = new TName() { CommonName = issuer }, HasPrivateKey = privateKey, StoreLocation = store };

    [Fact]
    public void SelectCert_OffersSigningCertsOfStore_FilteredBySubjectOrIssuer()
    {
        var certs = new[]
        {
            Cert("Novák", "PostSignum QCA", true, CustomCertInfo.SystemStore.My),
            Cert("Bez klíče", "PostSignum QCA", false, CustomCertInfo.SystemStore.My),
            Cert("Adam", "I.CA", true, CustomCertInfo.SystemStore.My),
            Cert("Kořen", "I.CA", true, CustomCertInfo.SystemStore.Root),
        };

        string[] Names(CustomCertInfo.SystemStore store, string text) => SelectCertWindowViewModel.Filter(certs, store, text).Select(x => x.Subject.CommonName).ToArray();

        // Only the chosen store and only certificates with a private key are listed, sorted by
        // name. A null filter matches all.
        Assert.Equal(new[] { "Adam", "Novák" }, Names(CustomCertInfo.SystemStore.My, null));
        // Store None means every store, and a whitespace filter means no filter.
        Assert.Equal(new[] { "Adam", "Kořen", "Novák" }, Names(CustomCertInfo.SystemStore.None, " "));
        // Matching also uses the issuer and ignores case.
        Assert.Equal(new[] { "Adam", "Kořen" }, Names(CustomCertInfo.SystemStore.None, "i.ca"));
        Assert.Equal(new[] { "Novák" }, Names(CustomCertInfo.SystemStore.My, "NOV"));
    }
}
