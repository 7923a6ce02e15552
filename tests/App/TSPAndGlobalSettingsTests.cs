using System;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using Xunit;
using CommonTSP = RENBERA.Signing.Sign.Common.Settings.TSP_Settings;
using Profiles = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
using TSPs = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings;

namespace RENBERA.Tests.App;

[Collection("AppSettings")]
public class TSPAndGlobalSettingsTests
{
    [Fact]
    public void TSPServers_AddEditDelete_RefusedWhileProfileUsesIt_SaveLoad()
    {
        string dir = ProfileSettingsTests.FreshSettings();
        TSPs tsps = TSPs.Current;
        Guid id = tsps.Add_NewTSP("Místní TSA");
        TSPVO edit = tsps.GetTSP(id).Clone();
        edit.Name = "Přejmenováno";
        edit.TSPData.TSP_Url = "http://127.0.0.1:1/tsa";
        tsps.UpdateTSP(edit);
        Assert.Equal(id, tsps.GetTSP("přejmenováno").Id);
        Assert.Equal("http://127.0.0.1:1/tsa", tsps.GetTSP(id).TSPData.TSP_Url);

        Guid profileId = Profiles.Current.CAdESManipulator.Add_NewProfile("CAdES s razítkem");
        Profiles.Current.CAdESManipulator.Get(profileId).SignSettings.TSP_Settings.TSPId = id;
        Assert.False(SettingsManager.CanTSPDelete(id));
        Assert.True(SettingsManager.CanProfileDelete(profileId));
        Profiles.Current.CAdESManipulator.DeleteProfile(profileId);
        Assert.True(SettingsManager.CanTSPDelete(id));

        Guid other = tsps.Add_NewTSP("Druhý");
        tsps.Delete(other);
        tsps.SaveSettings();
        tsps.LoadSettings();
        Assert.Equal(new[] { ("Přejmenováno", id) }, tsps.Get_TSPs().ToArray());
        Assert.Contains("\"LoginType\": \"LoginPass\"", File.ReadAllText(Path.Combine(dir, "TSPSettings.cfg")));
    }

    [Theory]
    [InlineData(true, "http://127.0.0.1:1/tsa", CommonTSP.eTSPLoginType.NamePass)]
    [InlineData(false, null, CommonTSP.eTSPLoginType.None)]
    public void SignSettings_FromProfile_CarryTSPServerOnlyWhenIncluded(bool includeTSP, string url, CommonTSP.eTSPLoginType login)
    {
        ProfileSettingsTests.FreshSettings();
        Guid tspId = TSPs.Current.Add_NewTSP("TSA");
        TSPs.Current.GetTSP(tspId).TSPData.TSP_Url = "http://127.0.0.1:1/tsa";
        var cades = Profiles.Current.CAdESManipulator.Get(Profiles.Current.CAdESManipulator.AddDefaultProfile());
        cades.SignSettings.TSP_Settings.IncludeTSP = includeTSP;
        cades.SignSettings.TSP_Settings.TSPId = tspId;
        cades.SignSettings.HashAlgorithm = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.SignSettingsVO.eHashAlgorithm.SHA512;
        var pades = Profiles.Current.PAdESManipulator.Get(Profiles.Current.PAdESManipulator.AddDefaultProfile_T());
        pades.SignSettings.TSP_Settings.IncludeTSP = includeTSP;
        pades.SignSettings.TSP_Settings.TSPId = tspId;

        var cadesSettings = SettingsManager.GetSignSettings_FromProfile(cades);
        var padesSettings = pades.GetConversionToSignSettings().GetSignSettings_FromProfile();

        Assert.Equal((includeTSP, url, login), (cadesSettings.TSP_Settings.IncludeTSP, cadesSettings.TSP_Settings.TSP_Url, cadesSettings.TSP_Settings.LoginType));
        Assert.Equal(RENBERA.Signing.Sign.Cades.Settings.CadesSettings.eHashAlgorithm.SHA512, cadesSettings.HashAlgorithm);
        Assert.Equal((includeTSP, url), (padesSettings.TSP_Settings.IncludeTSP, padesSettings.TSP_Settings.TSP_Url));
    }

    [Fact]
    public void GlobalSettings_SaveLoad_ProxyMappedIntoLibrarySettings()
    {
        string file = Path.Combine(AppTestEnv.NewDir(), "GlobalSettings.cfg");
        var gs = new GlobalSettings();
        gs.Set_FileNameForSave(file);
        gs.LoadSettings();
        gs.Update_Proxy(new ProxySettingsVO() { Enable = true, Host = "proxy.local", Port = 3128, AuthMode = ProxySettingsVO.eAuthType.BasicAuth, UserName = "jan", Password = "heslo" });
        gs.Update_VersionApp(new VersionAppVO() { Major = 3, Minor = 2 });
        gs.SaveSettings();

        var loaded = new GlobalSettings();
        loaded.LoadSettings(file);
        ProxySettingsVO proxy = loaded.Get_Proxy();
        Assert.Equal(3, loaded.Get_VersionApp().Major);

        var pdf = new RENBERA.Signing.PDF.Settings.ProxySettings();
        var common = new RENBERA.Signing.Sign.Common.Settings.ProxySettings();
        GlobalSettings_Mapping.Map(proxy, pdf);
        GlobalSettings_Mapping.Map(proxy, common);
        Assert.Equal((true, "proxy.local", 3128, "jan", "heslo", RENBERA.Signing.PDF.Settings.ProxySettings.eAuthMode.BasicAuth),
            (pdf.Enable, pdf.Host, pdf.Port, pdf.UserName, pdf.Password, pdf.AuthMode));
        Assert.Equal(("jan", "heslo", RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode.Basic), (common.UserName, common.Password, common.AuthMode));
    }
}
