/*
 * Handles the CAdES profiles stored at _settings.Data.CAdESProfiles: fetching by id or name,
 * checking existence, adding, deleting, updating and creating a default profile. Lookups by id
 * compare ProfileId; lookup by name ignores case and returns the first match or null. Add throws
 * when the id already exists, the two creation methods generate the id with SequenceGuid.Generate,
 * and delete and update quietly return when nothing is found.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.Shared.Helpers;
using System;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators
{
    public struct CAdESManipulator
    {
        private ProfileSettingsWraper _settings;

        public int Count => _settings.Data.CAdESProfiles.Count;

        public CAdESManipulator(ProfileSettingsWraper settings)
        {
            _settings = settings;
        }

        public RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO Get(Guid profileId)
        {
            return _settings.Data.CAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
        }

        public RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO Get(string profileName)
        {
            return _settings.Data.CAdESProfiles.FirstOrDefault(x => string.Compare(x.Name, profileName, true) == 0);
        }

        public bool Exist(Guid profileId)
        {
            return _settings.Data.CAdESProfiles.Any(x => x.ProfileId == profileId);
        }

        public void Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO data)
        {
            // Duplicates are judged by ProfileId alone; the thrown message carries the id.
            if (Exist(data.ProfileId)) throw new Exception($"Profile {data.ProfileId} exist");

            _settings.Data.CAdESProfiles.Add(data);
        }

        public Guid Add_NewProfile(string name)
        {
            RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO profile = new RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO();
            profile.ProfileId = SequenceGuid.Generate();
            profile.Name = name;
            // Stamped in UTC, like the timestamps UpdateProfile writes, so the two are comparable.
            profile.TimestampLastChangeUtc = DateTime.UtcNow;
            _settings.Data.CAdESProfiles.Add(profile);
            return profile.ProfileId;
        }

        public void DeleteProfile(Guid profileId)
        {
            // When ProfileIsActive is true the method returns before searching, leaving the list
            // as it was.
            if (ProfileSettings.ProfileIsActive(_settings.Data, profileId)) return;

            var delete = _settings.Data.CAdESProfiles.FirstOrDefault(x => x.ProfileId == profileId);
            if (delete != null)
                _settings.Data.CAdESProfiles.Remove(delete);
        }

        public void UpdateProfile(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO profile)
        {
            var item = _settings.Data.CAdESProfiles.FirstOrDefault(x => x.ProfileId == profile.ProfileId);
            if (item == null) return;

            // Fill_From runs on the stored object and the change time is set afterward, so a
            // timestamp in the argument does not survive.
            item.Fill_From(profile);
            item.TimestampLastChangeUtc = DateTime.UtcNow;
        }




        public Guid AddDefaultProfile(DateTime? timestamp = null)
        {
            var profile = new RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO();
            profile.ProfileId = SequenceGuid.Generate();
            
            profile.Name = SettingsManager.MapDefaultProfileTitle[ProfileHelper.ProfileType.CAdES_BES];
            profile.IsDefault = true;

            // Defaults are backup before signing, SHA256, and TSP_Settings with both
            // AddValidationData and IncludeTSP off; Name and Note use the CAdES_BES entries.
            profile.SignSettings.CreateBackupBeforeSign = true;
            profile.SignSettings.HashAlgorithm = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.SignSettingsVO.eHashAlgorithm.SHA256;
            profile.SignSettings.TSP_Settings.AddValidationData = false;
            profile.SignSettings.TSP_Settings.IncludeTSP = false;

            profile.Note = SettingsManager.MapDefaultProfileNote[ProfileHelper.ProfileType.CAdES_BES];
            profile.TimestampLastChangeUtc = DateTime.UtcNow;

            // With a timestamp the UtcNow above is overwritten; e.g. passing DateTime.MinValue
            // stores that value.
            if (timestamp.HasValue) profile.TimestampLastChangeUtc = timestamp.Value;

            _settings.Data.CAdESProfiles.Add(profile);
            return profile.ProfileId;
        }


    }
}
