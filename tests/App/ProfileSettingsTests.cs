using System;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using Xunit;
using Profiles = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
using TSPs = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings;

#pragma warning disable CS0618 // stará data (Obsolete) se zakládají záměrně

namespace RENBERA.Tests.App;

/// <summary>
/// Shares the singleton settings with the other AppSettings tests, so these tests run one at a
/// time.
/// </summary>
[Collection("AppSettings")]
public class ProfileSettingsTests
{
    /// <summary>Prázdné nastavení v nové složce, jako při prvním startu (App.OnStartup: TSP, pak profily).</summary>
    internal static string FreshSettings()
    {
        string dir = AppTestEnv.NewDir();
        // The file name is set before loading, so a missing file gives empty settings and later
        // saves go into the test folder.
        TSPs.Current.Set_FileNameForSave(Path.Combine(dir, "TSPSettings.cfg"));
        TSPs.Current.LoadSettings();
        Profiles.Current.Set_FileNameForSave(Path.Combine(dir, "profileSettings.cfg"));
        Profiles.Current.LoadSettings();
        return dir;
    }

    [Fact]
    public void FirstStart_WritesDefaultAndProProfiles_FileLoadsBackEqual()
    {
        string dir = FreshSettings();
        // The default profile is added first. Pro profiles are added only when some profile
        // already exists.
        SettingsManager.AddDefaultProfileIfNotExist();
        SettingsManager.AddProProfilesIfAnyExist();

        Profiles ps = Profiles.Current;
        var profiles = ps.Get_Profiles().ToArray();
        // 8 profiles in total, 3 of them PAdES. Two of those three point at the default TSP, so
        // one PAdES profile has no timestamp server.
        Assert.Equal(3, profiles.Count(x => x.pType == ProfileWrapper.ProfileType.PAdES));
        Assert.Equal(8, profiles.Length);
        Assert.Equal(ProfileWrapper.ProfileType.PAdES, ps.GetActiveProfile().Type);
        Guid defTsp = TSPs.Current.DefaultTspId;
        Assert.NotNull(TSPs.Current.GetTSP(defTsp));
        Assert.Equal(2, profiles.Count(x => x.pType == ProfileWrapper.ProfileType.PAdES && ps.PAdESManipulator.Get(x.profileId).SignSettings.TSP_Settings.TSPId == defTsp));

        // podruhé už nic nepřidá
        SettingsManager.AddDefaultProfileIfNotExist();
        SettingsManager.AddProProfilesIfAnyExist();
        Assert.Equal(8, ps.Get_Profiles().Count());

        string file = Path.Combine(dir, "profileSettings.cfg");
        string saved = File.ReadAllText(file);
        // Loading and then saving rewrites the file byte for byte, so serialization stays stable
        // across a round trip.
        ps.LoadSettings();
        ps.SaveSettings();
        Assert.Equal(saved, File.ReadAllText(file));
        Assert.Equal(8, ps.Get_Profiles().Count());
    }

    [Fact]
    public void Manipulators_AddCopyEditSetActiveDelete_ForEachKind()
    {
        FreshSettings();
        Profiles ps = Profiles.Current;
        // Handled through dynamic so one loop drives all six profile kinds.
        object[] manipulators = { ps.PAdESManipulator, ps.CAdESManipulator, ps.ASICManipulator, ps.XAdESManipulator, ps.ABOKManipulator, ps.ZPMZManipulator };
        for (int i = 0; i < manipulators.Length; i++)
        {
            dynamic m = manipulators[i];
            Guid id = m.Add_NewProfile("Profil " + i);
            dynamic copy = m.Get(id).Clone();
            // A clone keeps the ProfileId, so the copy needs a new id before it is added.
            copy.ProfileId = Guid.NewGuid();
            copy.Name = "Kopie " + i;
            m.Add(copy);
            // Assert.Throws needs the exact type, so adding a duplicate id throws a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => { m.Add(copy); });

            dynamic edit = m.Get(id).Clone();
            edit.Note = "upraveno";
            m.UpdateProfile(edit);
            Assert.Equal("upraveno", (string)m.Get(id).Note);
            // Profile lookup by name ignores case.
            Assert.Equal(id, ps.GetProfile("profil " + i).ProfileId);

            ps.SetActiveProfile((Guid)copy.ProfileId);
            Assert.Equal((Guid)copy.ProfileId, ps.GetActiveProfile().ProfileId);
            m.DeleteProfile((Guid)copy.ProfileId); // aktivní profil smazat nelze
            Assert.NotNull(m.Get((Guid)copy.ProfileId));
            ps.SetActiveProfile(id);
            m.DeleteProfile((Guid)copy.ProfileId);
            Assert.Null(m.Get((Guid)copy.ProfileId));
        }
        ps.SetActiveProfile(Guid.NewGuid()); // neexistující profil aktivní nebude
        // One profile of each kind is left, and the last one set active (ZPMZ) stays active.
        Assert.Equal(6, ps.Get_Profiles().Count());
        Assert.Equal(ProfileWrapper.ProfileType.ZPMZ, ps.GetActiveProfile().Type);
    }

    [Theory]
    [InlineData("profile", "{\"PAdESProfiles\":[{\"Name\":\"bez Id\",\"SignSettings\":{}}]}")]
    [InlineData("tsp", "")]
    [InlineData("global", "{\"ProxySettings\":")]
    public void DamagedFile_RaisesSettingsException(string kind, string content)
    {
        string file = Path.Combine(AppTestEnv.NewDir(), "damaged.cfg");
        File.WriteAllText(file, content);
        Exception ex = kind switch
        {
            "profile" => Assert.Throws<ProfileSettingsException>(() => new Profiles().LoadSettings(file)),
            "tsp" => Assert.Throws<TSPSettingsException>(() => new TSPs().LoadSettings(file)),
            _ => Assert.Throws<GlobalSettingsException>(() => new GlobalSettings().LoadSettings(file)),
        };
        // The message contains the file name, so the damaged file can be identified.
        Assert.Contains("damaged", ex.Message);
    }

    [Fact]
    public void OldData_ConvertedToTSPServersAndPAdESProfiles()
    {
        string dir = FreshSettings();
        Profiles ps = Profiles.Current;
        // All old profiles share one TSA URL. Only the login differs for the last one, and
        // timestamping is off for "Bez razítka".
        ProfileOldVO Old(string name, bool tsp, string login = "user")
        {
            var p = new ProfileOldVO() { ProfileId = Guid.NewGuid(), Name = name };
            p.SignSettings.TSP_Settings.IncludeTSP = tsp;
            p.SignSettings.TSP_Settings.TSP_Url = "http://127.0.0.1:1/tsa";
            p.SignSettings.TSP_Settings.LoginType = TSP_Settings.eTSPLoginType.LoginPass;
            p.SignSettings.TSP_Settings.TSP_Login = login;
            p.SignSettings.TSP_Settings.TSP_HashAlgorithm = TSP_Settings.eHashAlgorithm.SHA512;
            p.SignSettings.HashAlgorithm = SignSettingsVO.eHashAlgorithm.SHA384;
            p.SignSettings.SignLook.Position.WidthMM = 40;
            return p;
        }
        ps.OldManipulator.Add(Old("Starý 1", true));
        ps.OldManipulator.Add(Old("Starý 2", true));
        ps.OldManipulator.Add(Old("Bez razítka", false));
        ps.OldManipulator.Add(Old("Jiný účet", true, "jiny"));
        // Saved and reloaded so the converters work from the persisted state.
        ps.SaveSettings();
        ps.LoadSettings();

        // TSP data is converted first, and the PAdES conversion then refers to the new server ids,
        // as checked below.
        new ConverterOldTSPData().CheckAndConvert();
        new ConverterOldProfilesToNewPades().CheckAndConvert();
        ps.LoadSettings();

        // stejný server se stejným účtem dvou profilů se převede jednou, s jiným účtem zvlášť
        var tsps = TSPs.Current.Get_TSPs().ToArray();
        // Two servers result: one for the two profiles sharing URL and login, and one for the
        // other login. The profile without a timestamp adds none.
        Assert.Equal(2, tsps.Length);
        var tsp = tsps[0];
        // The server takes its title from the first profile that uses it.
        Assert.Equal("Starý 1", tsp.tspTitle);
        var tspData = TSPs.Current.GetTSP(tsp.tspId).TSPData;
        Assert.Equal(("http://127.0.0.1:1/tsa", "user"), (tspData.TSP_Url, tspData.TSP_Login));
        Assert.Equal(RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs.TSPDataVO.eHashAlgorithm.SHA512, tspData.TSP_HashAlgorithm);
        // Converted old profiles are removed from the old list.
        Assert.Equal(0, ps.OldManipulator.Count);
        var pades = ps.Get_Profiles().Select(x => ps.PAdESManipulator.Get(x.profileId)).ToArray();
        // The new PAdES profiles keep the order of the old ones, and the profile without a
        // timestamp gets a null TSPId.
        Assert.Equal(new Guid?[] { tsp.tspId, tsp.tspId, null, tsps[1].tspId }, pades.Select(x => x.SignSettings.TSP_Settings.TSPId));
        Assert.Equal("jiny", TSPs.Current.GetTSP(tsps[1].tspId).TSPData.TSP_Login);
        Assert.All(pades, x => Assert.Equal(40, x.SignSettings.SignLook.Position.WidthMM));
        Assert.All(pades, x => Assert.Equal(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.SignSettingsVO.eHashAlgorithm.SHA384, x.SignSettings.HashAlgorithm));
    }

    /// <summary>Úroveň PAdES profilu v seznamu profilů plyne ze záložky TSP editoru (razítko, validační data).</summary>
    [Theory]
    [InlineData(false, false, "PAdES-B")]
    [InlineData(false, true, "PAdES-B")]
    [InlineData(true, false, "PAdES-T")]
    [InlineData(true, true, "PAdES-LT")]
    public void PAdESProfile_LevelFollowsTSPTab(bool includeTSP, bool addValidationData, string level)
    {
        // The level depends only on the two TSP flags: validation data without a timestamp still
        // gives PAdES-B.
        var profile = new RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.ProfilePAdESVO();
        profile.SignSettings.TSP_Settings.IncludeTSP = includeTSP;
        profile.SignSettings.TSP_Settings.AddValidationData = addValidationData;
        Assert.Equal(level, ProfileHelper.GetProfileTypeName(profile));
    }
}
