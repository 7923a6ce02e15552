/*
 * Manages PAdES signing profiles in the settings wrapper the same way as the legacy list, keyed by
 * profile id, and also stamps TimestampLastChangeUtc on creation and update. Profiles can also be
 * found by name, ignoring case. Three builders create the default basic, T and LT profiles; each
 * is flagged IsDefault, differs in signature type and timestamp options, and carries the same five
 * visible text lines. Only the constructor's wrapper is held, so each call works on
 * _settings.Data.PAdESProfiles directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators;

public struct PAdESManipulator
{
    #region variables and properties
    private ProfileSettingsWraper _settings;
    public int Count { get { return _settings.Data.PAdESProfiles.Count; } }
    #endregion

    #region constructors
    public PAdESManipulator(ProfileSettingsWraper settings)
    {
        _settings = settings;
    }
    #endregion
    #region getters

    /// <summary>
    /// Returns the first id match, or null.
    /// </summary>
    public ProfilePAdESVO? Get(Guid profileId)
    {
        return _settings.Data.PAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
    }

    /// <summary>
    /// string.Compare with ignoreCase treats "Basic" and "BASIC" as equal. Names are not kept
    /// unique, so the first matching profile in list order wins, and null comes back when none
    /// matches.
    /// </summary>
    public ProfilePAdESVO? Get(string profileName)
    {
        return _settings.Data.PAdESProfiles.FirstOrDefault(x => string.Compare(x.Name, profileName, ignoreCase: true) == 0);
    }

    /// <summary>
    /// Runs lazily, so the pairs reflect the list as it is while the caller enumerates.
    /// </summary>
    public IEnumerable<(string profileName, Guid profileId)> Get_Profiles()
    {
        foreach (ProfilePAdESVO profile in _settings.Data.PAdESProfiles)
        {
            yield return new(profile.Name, profile.ProfileId);
        }
    }
    #endregion

    public bool Exist(Guid profileId)
    {
        return _settings.Data.PAdESProfiles.Any(x => x.ProfileId == profileId);
    }

    /// <summary>
    /// Throws for an id already present. Unlike Add_NewProfile, it leaves TimestampLastChangeUtc as
    /// the caller set it.
    /// </summary>
    public void Add(ProfilePAdESVO data)
    {
        if (Exist(data.ProfileId))
        {
            throw new Exception($"Profile {data.ProfileId} exist");
        }

        _settings.Data.PAdESProfiles.Add(data);
    }

    /// <summary>
    /// Runs no duplicate check because the id is freshly generated. The name is taken as given,
    /// even if another profile already uses it.
    /// </summary>
    public Guid Add_NewProfile(string name)
    {
        var profileData = new ProfilePAdESVO();
        profileData.ProfileId = SequenceGuid.Generate();
        profileData.SignSettings.TSP_Settings.DataConverted = true;
        profileData.Name = name;
        // Records creation as the last change, in UTC.
        profileData.TimestampLastChangeUtc = DateTime.UtcNow;
        _settings.Data.PAdESProfiles.Add(profileData);
        return profileData.ProfileId;

    }

    /// <summary>
    /// Does nothing when the profile is active or the id is unknown.
    /// </summary>
    public void DeleteProfile(Guid profileId)
    {
        //Nelze smazat, pokud je aktivní
        if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) { return; }

        ProfilePAdESVO? profile = _settings.Data.PAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
        if (profile is not null) { _settings.Data.PAdESProfiles.Remove(profile); }
    }

    /// <summary>
    /// Ignores unknown ids without error.
    /// </summary>
    public void UpdateProfile(ProfilePAdESVO profile)
    {
        ProfilePAdESVO? profileData = _settings.Data.PAdESProfiles.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
        if (profileData is null) { return; }
        profileData.Fill_From(profile);
        // Set after Fill_From, so the stored entry ends with the current UTC time whatever
        // Fill_From copied.
        profileData.TimestampLastChangeUtc = DateTime.UtcNow;
    }

    #region defaultní profily
    /// <summary>
    /// Builds the basic default: SigType PAdES_Basic, a visible signature, IncludeTSP off and a
    /// backup before signing. The name and note come from the default-title and default-note maps,
    /// keyed by profile type. It is appended without an Exist check, since the id is new.
    /// </summary>
    public Guid AddDefaultProfile_B(DateTime? timestamp = null)
    {
        var profileData = new ProfilePAdESVO();
        profileData.ProfileId = SequenceGuid.Generate();
        profileData.Name = SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_BES);
        profileData.IsDefault = true;
        profileData.TimestampLastChangeUtc = DateTime.UtcNow;
        // A supplied timestamp replaces the current time; for example, passing a stored change
        // time keeps that time instead of now.
        if (timestamp.HasValue) { profileData.TimestampLastChangeUtc = timestamp.Value; }
        profileData.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_Basic;
        profileData.SignSettings.SignLook.Visibility = true;
        profileData.SignSettings.TSP_Settings.IncludeTSP = false;
        profileData.SignSettings.TSP_Settings.DataConverted = true;
        profileData.SignSettings.CreateBackupBeforeSign = true;
        profileData.Note = SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_BES);
        // Adds five enabled lines at font size 10, in this order: fixed title text, CN,
        // organization, time using the CZ enum value, and algorithm. The array keeps that order.
        var texts = new List<SignLook_Text>();
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Title, FontSize = 10, CustomText = "Elektronicky podepsáno" });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.CN, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Organization, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Time, FontSize = 10, EnumVal = (int)SignLook_Text.eTimeFormatLanguage.CZ });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Algorithm, FontSize = 10 });
        profileData.SignSettings.SignLook.Texts = texts.ToArray();

        _settings.Data.PAdESProfiles.Add(profileData);
        return profileData.ProfileId;
    }


    /// <summary>
    /// Same as the basic default, except that SigType is PAdES_T and IncludeTSP is set to true.
    /// </summary>
    public Guid AddDefaultProfile_T(DateTime? timestamp = null)
    {
        string profileName = SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_T);

        var profileData = new ProfilePAdESVO();
        profileData.ProfileId = SequenceGuid.Generate();
        profileData.Name = profileName;
        profileData.IsDefault = true;
        profileData.TimestampLastChangeUtc = DateTime.UtcNow;
        if (timestamp.HasValue) { profileData.TimestampLastChangeUtc = timestamp.Value; }
        profileData.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_T;
        profileData.SignSettings.SignLook.Visibility = true;
        profileData.SignSettings.TSP_Settings.IncludeTSP = true;
        profileData.SignSettings.TSP_Settings.DataConverted = true;
        profileData.Note = SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_T);
        // This text list repeats the one in AddDefaultProfile_B line for line.
        var texts = new List<SignLook_Text>();
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Title, FontSize = 10, CustomText = "Elektronicky podepsáno" });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.CN, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Organization, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Time, FontSize = 10, EnumVal = (int)SignLook_Text.eTimeFormatLanguage.CZ });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Algorithm, FontSize = 10 });
        profileData.SignSettings.SignLook.Texts = texts.ToArray();
        // Set here after the texts, with the same result as in the basic builder.
        profileData.SignSettings.CreateBackupBeforeSign = true;
        _settings.Data.PAdESProfiles.Add(profileData);
        return profileData.ProfileId;
    }


    /// <summary>
    /// Like the T default, plus AddValidationData; this is the only default that sets it.
    /// </summary>
    public Guid AddDefaultProfile_LT(DateTime? timestamp = null)
    {
        string profileName = SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_LT);

        var profileData = new ProfilePAdESVO();
        profileData.ProfileId = SequenceGuid.Generate();
        profileData.Name = profileName;
        profileData.IsDefault = true;
        profileData.TimestampLastChangeUtc = DateTime.UtcNow;
        if (timestamp.HasValue) { profileData.TimestampLastChangeUtc = timestamp.Value; }
        profileData.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_LT;
        profileData.SignSettings.SignLook.Visibility = true;
        profileData.SignSettings.TSP_Settings.IncludeTSP = true;
        profileData.SignSettings.TSP_Settings.AddValidationData = true;
        profileData.SignSettings.TSP_Settings.DataConverted = true;
        profileData.Note = SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.PAdES_LT);
        var texts = new List<SignLook_Text>();
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Title, FontSize = 10, CustomText = "Elektronicky podepsáno" });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.CN, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Organization, FontSize = 10 });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Time, FontSize = 10, EnumVal = (int)SignLook_Text.eTimeFormatLanguage.CZ });
        texts.Add(new SignLook_Text() { IsEnabled = true, Key = SignLook_Text.eKey.Algorithm, FontSize = 10 });
        profileData.SignSettings.SignLook.Texts = texts.ToArray();
        profileData.SignSettings.CreateBackupBeforeSign = true;
        _settings.Data.PAdESProfiles.Add(profileData);
        return profileData.ProfileId;
    }

    #endregion
}
