/*
 * Keeps the legacy profile list inside the settings wrapper: it looks profiles up by id, lists
 * name and id pairs, and adds, deletes and updates them in place. The struct holds nothing but the
 * wrapper given to its constructor. Every call therefore reads or changes
 * _settings.Data.ProfilesOld directly, with the profile id as the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators;

public struct OldProfileManipulator
{
    #region variables and properties
    private ProfileSettingsWraper _settings;
    public int Count { get { return _settings.Data.ProfilesOld.Count; } }
    #endregion

    #region constructors
    public OldProfileManipulator(ProfileSettingsWraper settings)
    {
        _settings = settings;
    }
    #endregion
    #region getters

    /// <summary>
    /// Returns the first profile whose id matches, or null when none does.
    /// </summary>
    public ProfileOldVO? Get(Guid profileId)
    {
        return _settings.Data.ProfilesOld.FirstOrDefault(x => x.ProfileId == profileId);
    }

    /// <summary>
    /// Runs lazily, so the list is walked only as the caller enumerates and reflects its contents
    /// at that time.
    /// </summary>
    public IEnumerable<(string profileName, Guid profileId)> Get_Profiles()
    {
        foreach (ProfileOldVO profile in _settings.Data.ProfilesOld)
        {
            yield return new(profile.Name, profile.ProfileId);
        }
    }
    #endregion

    public bool Exist(Guid profileId)
    {
        return _settings.Data.ProfilesOld.Any(x => x.ProfileId == profileId);
    }

    /// <summary>
    /// Rejects an id already in the list with a plain Exception, which keeps ids unique for the
    /// lookups that take the first match.
    /// </summary>
    public void Add(ProfileOldVO data)
    {
        if (Exist(data.ProfileId))
        {
            throw new Exception($"Profile {data.ProfileId} exist");
        }

        _settings.Data.ProfilesOld.Add(data);
    }

    /// <summary>
    /// Needs no duplicate check because the id is newly generated; the name is not compared with
    /// existing ones.
    /// </summary>
    public Guid Add_NewProfile(string name)
    {
        var profileData = new ProfileOldVO();
        profileData.ProfileId = SequenceGuid.Generate();
        profileData.SignSettings.TSP_Settings.DataConverted = true;
        profileData.Name = name;
        _settings.Data.ProfilesOld.Add(profileData);
        return profileData.ProfileId;
    }

    /// <summary>
    /// Returns silently both when the profile is active and when no profile has the id.
    /// </summary>
    public void DeleteProfile(Guid profileId)
    {
        //Nelze smazat, pokud je aktivní
        if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) { return; }

        ProfileOldVO? profile = _settings.Data.ProfilesOld.FirstOrDefault(x => x.ProfileId == profileId);
        if (profile is not null) { _settings.Data.ProfilesOld.Remove(profile); }
    }

    /// <summary>
    /// Ignores unknown ids. The stored object is filled from the given one rather than swapped out,
    /// so it stays the same instance in the list.
    /// </summary>
    public void UpdateProfile(ProfileOldVO profile)
    {
        ProfileOldVO? profileData = _settings.Data.ProfilesOld.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
        if (profileData is null) { return; }
        profileData.Fill_From(profile);
    }
}
