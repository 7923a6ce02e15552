/*
 * Edits the XAdES profile list held in `_settings.Data.XAdESProfiles`: lookup by id or by name,
 * existence check, adding, deleting, in-place update, and creating a default profile. The struct
 * keeps no list of its own. Every member reads and writes that list directly, so changes land in
 * the settings data the wrapper was built with.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators
{
    public struct XAdESManipulator
    {
        private ProfileSettingsWraper _settings;

        /// <summary>
        /// Количество записей в профилях
        /// </summary>
        public int Count => _settings.Data.XAdESProfiles.Count;

        public XAdESManipulator(ProfileSettingsWraper settings)
        {
            this._settings = settings;
        }

        /// <summary>
        /// Returns the first profile with a matching id, or null when none matches.
        /// </summary>
        public ProfileXAdESVO Get(Guid profileId) =>   _settings.Data.XAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
        /// <summary>
        /// `string.Compare` with ignoreCase true makes "Main" and "MAIN" equal. If two profiles
        /// share a name, the first in list order is returned. Null means no match.
        /// </summary>
        public ProfileXAdESVO Get(string profileName) => _settings.Data.XAdESProfiles.FirstOrDefault(x =>  string.Compare( x.Name, profileName, true ) == 0 );
        /// <summary>
        /// Проверка ид профиля на существование
        /// </summary>
        /// <param name="profileId">Ид профиля</param>
        /// <returns></returns>
        public bool Exist(Guid profileId) => _settings.Data.XAdESProfiles.Any(x => x.ProfileId.Equals(profileId));


        public void Add(ProfileXAdESVO data)
        {
            // A repeated id throws instead of adding a second entry. Names are not checked, so two
            // profiles may share a name.
            if (Exist(data.ProfileId)) { throw new Exception($"Profile {data.ProfileId} exist"); }
            _settings.Data.XAdESProfiles.Add(data);
        }

        public Guid Add_NewProfile(string name)
        {
            var newProfile = new ProfileXAdESVO();
            // The id comes from `SequenceGuid.Generate` and, unlike `Add`, is not checked with
            // `Exist` before the profile is appended.
            newProfile.ProfileId = Shared.Helpers.SequenceGuid.Generate();
            newProfile.Name = name;
            newProfile.TimestampLastChangeUtc = DateTime.UtcNow;

            _settings.Data.XAdESProfiles.Add(newProfile);

            return newProfile.ProfileId;
        }

        public void DeleteProfile(Guid profileId)
        {
            // Returns without deleting when `ProfileSettings.ProfileIsActive` reports this id. An
            // unknown id also does nothing.
            if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) { return; }

            var profile = _settings.Data.XAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
            if (profile != null)
            {
                _settings.Data.XAdESProfiles.Remove(profile);
            }
        }

        public void UpdateProfile(ProfileXAdESVO profile)
        {
            var dest = _settings.Data.XAdESProfiles.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
            // An unknown id is ignored silently rather than added.
            if (dest == null) { return; }

            dest.Fill_From(profile);

            // Set after `Fill_From`, so the stored timestamp is always the current UTC time,
            // whatever the incoming profile carried.
            dest.TimestampLastChangeUtc = DateTime.UtcNow;
        }

        public Guid AddDefaultProfile(DateTime? timestamp = null)
        {
            var newProfile = new ProfileXAdESVO();
            newProfile.ProfileId = Shared.Helpers.SequenceGuid.Generate();
            // Title and note come from the `SettingsManager` maps under the `XAdES_BES` key. Other
            // profiles' `IsDefault` flags are left as they are.
            newProfile.Name = SettingsManager.MapDefaultProfileTitle.MapByKey( ProfileHelper.ProfileType.XAdES_BES );
            newProfile.IsDefault = true;
            newProfile.TimestampLastChangeUtc = DateTime.UtcNow;
            // A supplied timestamp replaces the `UtcNow` set above, so the timestamp argument
            // decides the stored value.
            if ( timestamp.HasValue ) {
                newProfile.TimestampLastChangeUtc = timestamp.Value;
            }

            // Every signing option is set explicitly here rather than taken from the constructor's
            // defaults.
            newProfile.SignSettings.CreateBackupBeforeSign = true;
            newProfile.SignSettings.SignKind = SignSettingsVO.eSignKind.Enveloping;
            newProfile.SignSettings.HashAlgorithm = SignSettingsVO.eHashAlgorithm.SHA256;
            newProfile.SignSettings.CanonizationMethod = SignSettingsVO.eCanonizationMethod.Canonical;
            newProfile.SignSettings.TSP_Settings.AddValidationData = false;
            newProfile.SignSettings.TSP_Settings.IncludeTSP = false;
            newProfile.Note = SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.XAdES_BES);

            _settings.Data.XAdESProfiles.Add(newProfile);

            return newProfile.ProfileId;
        }

    } // end struct XAdESManipulator
} // end area ProfileManipulators
