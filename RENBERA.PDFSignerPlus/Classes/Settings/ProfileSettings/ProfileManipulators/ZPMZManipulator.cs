/*
 * Edits the ZPMZ profile list held in `_settings.Data.ZPMZProfiles`: lookup by id or by name,
 * existence check, adding, deleting, in-place update, and creating a default profile. The struct
 * keeps no list of its own. Every member works on that list directly, so edits go into the
 * settings data the wrapper was built with.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators
{
    public struct ZPMZManipulator
    {
        private ProfileSettingsWraper _settings;

        /// <summary>
        /// Количество записей в профилях
        /// </summary>
        public int Count => _settings.Data.ZPMZProfiles.Count;

        public ZPMZManipulator(ProfileSettingsWraper settings)
        {
            this._settings = settings;
        }

        /// <summary>
        /// Returns the first profile with a matching id, or null when none matches.
        /// </summary>
        public ProfileZPMZVO Get(Guid profileId) =>   _settings.Data.ZPMZProfiles.FirstOrDefault(x => x.ProfileId == profileId);
        /// <summary>
        /// Case-insensitive comparison, so "Main" matches "MAIN". The first match in list order
        /// wins, and null means none.
        /// </summary>
        public ProfileZPMZVO Get(string profileName) => _settings.Data.ZPMZProfiles.FirstOrDefault(x =>  string.Compare( x.Name, profileName, true ) == 0 );
        /// <summary>
        /// Проверка ид профиля на существование
        /// </summary>
        /// <param name="profileId">Ид профиля</param>
        /// <returns></returns>
        public bool Exist(Guid profileId) => _settings.Data.ZPMZProfiles.Any(x => x.ProfileId.Equals(profileId));


        public void Add(ProfileZPMZVO data)
        {
            // A repeated id throws rather than adding a duplicate. Names are not checked for
            // repeats.
            if (Exist(data.ProfileId)) { throw new Exception($"Profile {data.ProfileId} exist"); }
            _settings.Data.ZPMZProfiles.Add(data);
        }

        public Guid Add_NewProfile(string name)
        {
            var newProfile = new ProfileZPMZVO();
            // Profiles made here start with the time stamp enabled, while `AddDefaultProfile`
            // below sets `IncludeTSP` to false.
            newProfile.SignSettings.TSP_Settings.IncludeTSP = true; // зпмз по умолчанию
            // The generated id is appended without an `Exist` check, unlike in `Add`.
            newProfile.ProfileId = Shared.Helpers.SequenceGuid.Generate();
            newProfile.Name = name;
            newProfile.TimestampLastChangeUtc = DateTime.UtcNow;

            _settings.Data.ZPMZProfiles.Add(newProfile);

            return newProfile.ProfileId;
        }

        public void DeleteProfile(Guid profileId)
        {
            // Nothing is removed while `ProfileSettings.ProfileIsActive` reports this id. An id
            // not in the list is also ignored.
            if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) { return; }

            var profile = _settings.Data.ZPMZProfiles.FirstOrDefault(x => x.ProfileId == profileId);
            if (profile != null)
            {
                _settings.Data.ZPMZProfiles.Remove(profile);
            }
        }

        public void UpdateProfile(ProfileZPMZVO profile)
        {
            var dest = _settings.Data.ZPMZProfiles.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
            // An unknown id is ignored rather than added.
            if (dest == null) { return; }

            dest.Fill_From(profile);

            // Written after `Fill_From`, so the timestamp always becomes the current UTC time.
            dest.TimestampLastChangeUtc = DateTime.UtcNow;
        }

        public Guid AddDefaultProfile(DateTime? timestamp = null)
        {
            var newProfile = new ProfileZPMZVO();
            newProfile.ProfileId = Shared.Helpers.SequenceGuid.Generate();
            // Title and note come from the `SettingsManager` maps under the `ZPMZ` key.
            // `IsDefault` on other profiles is not touched.
            newProfile.Name = SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.ZPMZ);
            newProfile.IsDefault = true;
            newProfile.TimestampLastChangeUtc = DateTime.UtcNow;
            // A supplied timestamp overrides the `UtcNow` value set just above.
            if ( timestamp.HasValue ) {
                newProfile.TimestampLastChangeUtc = timestamp.Value;
            }

            // PDF/A conversion is off and no conversion type is set. Backing up before conversion
            // is still enabled, so it applies if conversion is switched on later.
            newProfile.SignSettings.ConversionPdfToPdfaType =  SignSettingsVO.eConversionPdfToPdfaType.None;
            newProfile.SignSettings.EnableConversionPdfToPdfa_BeforeSign = false;
            newProfile.SignSettings.EnablePdfToPdfa_BackupBeforeConversion = true;
            newProfile.SignSettings.HashAlgorithm = SignSettingsVO.eHashAlgorithm.SHA256;
            newProfile.SignSettings.TSP_Settings.IncludeTSP = false;
            newProfile.Note = SettingsManager.MapDefaultProfileNote.MapByKey(ProfileHelper.ProfileType.ZPMZ);

            _settings.Data.ZPMZProfiles.Add(newProfile);

            return newProfile.ProfileId;
        }

    } // end struct ZPMZManipulator
} // end area ProfileManipulators
