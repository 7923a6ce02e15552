/*
 * Gives lookup, add, delete, update and default-creation operations over the ABOK profile list at
 * _settings.Data.ABOKProfiles, which is read anew on every call. Matching is by ProfileId
 * everywhere except Get(string), which matches Name ignoring case. Add throws on an existing id,
 * while Add_NewProfile and AddDefaultProfile make an id with SequenceGuid.Generate and return it.
 * DeleteProfile and UpdateProfile do nothing when no profile matches.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.Shared.Helpers;
using System;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators
{
    public struct ABOKManipulator
    {
        private ProfileSettingsWraper _settings;

        public int Count => _settings.Data.ABOKProfiles.Count;

        public ABOKManipulator(ProfileSettingsWraper settings)
        {
            _settings = settings;
        }

        public RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO Get(Guid profileId)
        {
            return _settings.Data.ABOKProfiles.FirstOrDefault(x => x.ProfileId == profileId);
        }

        public RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO Get(string profileName)
        {
            // string.Compare with ignoreCase true uses the current culture; among equal names the
            // first in list order wins, and a null profileName matches a profile whose Name is
            // null.
            return _settings.Data.ABOKProfiles.FirstOrDefault(x => string.Compare(x.Name, profileName, true) == 0);
        }

        public bool Exist(Guid profileId)
        {
            return _settings.Data.ABOKProfiles.Any(x => x.ProfileId == profileId);
        }

        public void Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO data)
        {
            // Only the id is checked, so a second profile with the same name is accepted.
            if (Exist(data.ProfileId)) throw new Exception($"Profile {data.ProfileId} exist");

            _settings.Data.ABOKProfiles.Add(data);
        }

        public Guid Add_NewProfile(string name)
        {
            RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO profile = new RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO();
            profile.ProfileId = SequenceGuid.Generate();
            profile.Name = name;
            profile.TimestampLastChangeUtc = DateTime.UtcNow;
            _settings.Data.ABOKProfiles.Add(profile);
            return profile.ProfileId;
        }

        public void DeleteProfile(Guid profileId)
        {
            // An active profile is kept and the caller gets no signal; ProfileIsActive is given
            // the whole Data, not just this list.
            if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) return;

            var delete = _settings.Data.ABOKProfiles.FirstOrDefault(x => x.ProfileId == profileId);
            if (delete != null)
                _settings.Data.ABOKProfiles.Remove(delete);
        }

        public void UpdateProfile(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO profile)
        {
            var item = _settings.Data.ABOKProfiles.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
            if (item == null) return;

            item.Fill_From(profile);
            // Set after Fill_From, so it replaces any timestamp the argument carried.
            item.TimestampLastChangeUtc = DateTime.UtcNow;
        }

        public Guid AddDefaultProfile(DateTime? timestamp = null)
        {
            var profile = new RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO();
            profile.ProfileId = SequenceGuid.Generate();

            profile.Name = SettingsManager.MapDefaultProfileTitle[ProfileHelper.ProfileType.ABOK];
            profile.IsDefault = true;

            profile.SignSettings.HashAlgorithm = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.SignSettingsVO.eHashAlgorithm.SHA256;

            profile.Note = SettingsManager.MapDefaultProfileNote[ProfileHelper.ProfileType.ABOK];
            profile.TimestampLastChangeUtc = DateTime.UtcNow;

            // When given, timestamp replaces the UtcNow set above, so the caller can fix the
            // change time.
            if (timestamp.HasValue) profile.TimestampLastChangeUtc = timestamp.Value;

            _settings.Data.ABOKProfiles.Add(profile);
            return profile.ProfileId;
        }
    }
}
