/*
 * Loads, holds and saves the JSON file of signing profiles, and answers which profile is active.
 * All profile data sits in one ProfileSettingsWraper whose Data object is shared with the
 * per-format manipulators built in the constructor, so loading swaps Data inside the wrapper
 * rather than the wrapper itself. Lookups by id or name go through the manipulators in a fixed
 * order (PAdES, CAdES, ASIC, XAdES, ABOK, ZPMZ) and wrap the first hit in a ProfileWrapper. A file
 * name must be set with Set_FileNameForSave before the parameterless LoadSettings, SaveSettings or
 * ResetProfiles are used.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// For loading, saving and management profiles
    /// </summary>
    public class ProfileSettings
    {
        /// <summary>
        /// Created in the constructor with the trace flag that Init_JsonHelper_Trace may change; it
        /// reads and writes the whole ProfilesSettingsVO in one piece.
        /// </summary>
        JsonHelper _jsonHelper;

        public readonly static string DefaultProfileName = "Výchozí";
        /// <summary>
        /// Built by its field initializer during type initialization, before the static constructor
        /// body sets _defaultRootProfileFolder. That order is harmless because the instance
        /// constructor never reads the folder.
        /// </summary>
        public static ProfileSettings Current { get; private set; } = new ProfileSettings();
        static string _defaultRootProfileFolder;

        /// <summary>
        /// Shared by reference with every manipulator. New data must be assigned to _settings.Data,
        /// not to this field, or the manipulators keep reading the old object.
        /// </summary>
        private ProfileSettingsWraper _settings;

        public ProfileManipulators.OldProfileManipulator OldManipulator { get; private set; }
        public ProfileManipulators.PAdESManipulator PAdESManipulator { get; private set; }
        public ProfileManipulators.CAdESManipulator CAdESManipulator { get; private set; }
        public ProfileManipulators.ASICManipulator ASICManipulator { get; private set; }
        public ProfileManipulators.XAdESManipulator XAdESManipulator { get; private set; }
        public ProfileManipulators.ABOKManipulator ABOKManipulator { get; private set; }
        public ProfileManipulators.ZPMZManipulator ZPMZManipulator { get; private set; }

        public ProfileManipulators.CertAdditionalData_Manipulator CertAdditionalData_Manipulator { get; private set; }


        /// <summary>
        /// The Conditional call below is removed from non-DEBUG builds. Release builds therefore
        /// keep LocalApplicationData, while DEBUG builds move the root to the assembly's folder.
        /// </summary>
        static ProfileSettings()
        {
            _defaultRootProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            //v případě debugu je cesta k souboru jinde, kvuli testovacím scénářům
            Set_DefaultRootProfileFolder();
        }


        [Conditional("DEBUG")]
        private static void Set_DefaultRootProfileFolder()
        {
            _defaultRootProfileFolder = FileHelper.GetAssemblyPath();
        }

        /// <summary>
        /// Target of the parameterless LoadSettings, SaveSettings and ResetProfiles; it stays empty
        /// until Set_FileNameForSave is called.
        /// </summary>
        private string _FileNameForSave = string.Empty;

        public ProfileSettings()
        {
            _settings = new ProfileSettingsWraper();

            OldManipulator = new ProfileManipulators.OldProfileManipulator(this._settings);
            PAdESManipulator = new ProfileManipulators.PAdESManipulator(this._settings);
            CAdESManipulator = new ProfileManipulators.CAdESManipulator(this._settings);
            ASICManipulator = new ProfileManipulators.ASICManipulator(this._settings);
            XAdESManipulator = new ProfileManipulators.XAdESManipulator(this._settings);
            ABOKManipulator = new ProfileManipulators.ABOKManipulator(this._settings);
            ZPMZManipulator = new ProfileManipulators.ZPMZManipulator(this._settings);

            CertAdditionalData_Manipulator = new ProfileManipulators.CertAdditionalData_Manipulator(this._settings);

            // Passed by ref so the DEBUG-only hook can switch it; in release builds the call is
            // removed and trace stays false.
            bool trace = false;
            this.Init_JsonHelper_Trace(ref trace);
            _jsonHelper = new JsonHelper(trace);
        }

        [Conditional("DEBUG")]
        void Init_JsonHelper_Trace(ref bool enable)
        {
            enable = false;
        }

        public void Set_FileNameForSave(string fileName)
        {
            _FileNameForSave = fileName;
        }

        /// <summary>
        /// Static and independent of _FileNameForSave. It creates the Renbera/PDFSigner+ folder
        /// under the root as a side effect, so SaveSettings can later create the file there.
        /// </summary>
        public static string Get_Default_FileForSave()
        {
            string appPath = Path.Combine(_defaultRootProfileFolder, "Renbera/PDFSigner+");
            Directory.CreateDirectory(appPath);
            return Path.Combine(appPath, "profileSettings.cfg");

        }

        /// <summary>
        /// Reads and writes the current Data directly, so the value is saved with the profiles and
        /// replaced whenever LoadSettings swaps Data.
        /// </summary>
        public string SelectedCertSHA256Fingerprint
        {
            get { return _settings.Data.SelectedCertSHA256Fingerprint; }
            set { _settings.Data.SelectedCertSHA256Fingerprint = value; }
        }

        /// <summary>
        /// Checks against a given settings object rather than this instance; when no active id is
        /// set, every id counts as inactive.
        /// </summary>
        public static bool ProfileIsActive(ProfilesSettingsVO _settings, Guid profileId)
        {
            if (_settings.ActiveProfileId.HasValue)
                return profileId == _settings.ActiveProfileId.Value;
            else
                return false;
        }

        /// <summary>
        /// Only clears the in-memory list; the change reaches disk on the next SaveSettings.
        /// </summary>
        public void DeleteOldProfiles()
        {
            _settings.Data.ProfilesOld.Clear();
        }

        /// <summary>
        /// An id found in none of the six format lists is ignored and the previous active id stays.
        /// Old-format profiles are not checked, so they cannot become active here.
        /// </summary>
        public void SetActiveProfile(Guid profileId)
        {

            if (
                    this.PAdESManipulator.Exist(profileId)
                    ||
                    this.CAdESManipulator.Exist(profileId)
                    ||
                    this.ASICManipulator.Exist(profileId)
                    ||
                    this.XAdESManipulator.Exist(profileId)
                    ||
                    this.ABOKManipulator.Exist(profileId)
                    ||
                    this.ZPMZManipulator.Exist(profileId)
                )
            {
                this._settings.Data.ActiveProfileId = profileId;
            }

        }

        /// <summary>
        /// Returns null both when no active id is stored and when the stored id matches no profile
        /// in any list. Lists are tried in the order PAdES, CAdES, ASIC, XAdES, ABOK, ZPMZ, and the
        /// first manipulator whose Get returns a profile wins.
        /// </summary>
        public ProfileWrapper GetActiveProfile()
        {
            if (_settings.Data.ActiveProfileId.HasValue == false)
            {
                return null;
            }


            {
                ProfileManipulators.PAdESManipulator p = this.PAdESManipulator;
                ProfilePAdESVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.PAdES, profile.ProfileId, profile.Name);

                }
            }

            {
                ProfileManipulators.CAdESManipulator p = this.CAdESManipulator;
                ProfileCAdESVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.CAdES, profile.ProfileId, profile.Name);

                }
            }
            {
                ProfileManipulators.ASICManipulator p = this.ASICManipulator;
                ProfileASICVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ASIC, profile.ProfileId, profile.Name);

                }
            }
            {
                ProfileManipulators.XAdESManipulator p = this.XAdESManipulator;
                ProfileXAdESVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {

                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.XAdES, profile.ProfileId, profile.Name);
                }
            }



            {
                ProfileManipulators.ABOKManipulator p = this.ABOKManipulator;
                ProfileABOKVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ABOK, profile.ProfileId, profile.Name);




                }
            }

            {
                ProfileManipulators.ZPMZManipulator p = this.ZPMZManipulator;
                ProfileZPMZVO profile = p.Get(this._settings.Data.ActiveProfileId.Value);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ZPMZ, profile.ProfileId, profile.Name);




                }
            }


            return null;
        }

        /// <summary>
        /// Searches in the same order as GetActiveProfile, so if a PAdES and a ZPMZ profile share a
        /// name, the PAdES one is returned. How names are compared is up to each manipulator's Get.
        /// </summary>
        public ProfileWrapper GetProfile(string profileName)
        {
            {
                ProfileManipulators.PAdESManipulator p = this.PAdESManipulator;
                ProfilePAdESVO profile = p.Get(profileName);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.PAdES, profile.ProfileId, profile.Name);
                }
            }

            {
                ProfileManipulators.CAdESManipulator p = this.CAdESManipulator;
                ProfileCAdESVO profile = p.Get(profileName);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.CAdES, profile.ProfileId, profile.Name);
                }
            }
            {
                ProfileManipulators.ASICManipulator p = this.ASICManipulator;
                ProfileASICVO profile = p.Get(profileName);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ASIC, profile.ProfileId, profile.Name);
                }
            }
            {
                ProfileManipulators.XAdESManipulator p = this.XAdESManipulator;
                ProfileXAdESVO profile = p.Get(profileName);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.XAdES, profile.ProfileId, profile.Name);
                }
            }



            {
                ProfileManipulators.ABOKManipulator p = this.ABOKManipulator;
                ProfileABOKVO profile = p.Get(profileName);
                if (profile != null)
                {

                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ABOK, profile.ProfileId, profile.Name);
                }
            }
            {
                ProfileZPMZVO profile = this.ZPMZManipulator.Get(profileName);
                if (profile != null)
                {
                    return new ProfileWrapper(profile, ProfileWrapper.ProfileType.ZPMZ, profile.ProfileId, profile.Name);
                }
            }



            return null;
        }

        /// <summary>
        /// An iterator, so nothing is read until enumeration. Each tuple then comes from the lists
        /// in Data at that moment, grouped by format in the same order as the lookups, and
        /// ProfilesOld is not included.
        /// </summary>
        public IEnumerable<(string profileName, string Note, Guid profileId, ProfileWrapper.ProfileType pType, DateTime LastUpdateTimestamp)> Get_Profiles()
        {


            foreach (ProfilePAdESVO p in this._settings.Data.PAdESProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.PAdES, p.TimestampLastChangeUtc);
            }
            foreach (ProfileCAdESVO p in this._settings.Data.CAdESProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.CAdES, p.TimestampLastChangeUtc);
            }
            foreach (ProfileASICVO p in this._settings.Data.ASICProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.ASIC, p.TimestampLastChangeUtc);
            }
            foreach (ProfileXAdESVO p in this._settings.Data.XAdESProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.XAdES, p.TimestampLastChangeUtc);
            }
            foreach (ProfileABOKVO p in this._settings.Data.ABOKProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.ABOK, p.TimestampLastChangeUtc);
            }
            foreach (ProfileZPMZVO p in this._settings.Data.ZPMZProfiles)
            {
                yield return (p.Name, p.Note, p.ProfileId, ProfileWrapper.ProfileType.ZPMZ, p.TimestampLastChangeUtc);
            }




        }



        public void LoadSettings()
        {
            LoadSettings(this._FileNameForSave);
        }
        /// <summary>
        /// A missing file gives a fresh, empty ProfilesSettingsVO rather than an error. Errors from
        /// opening the stream are not wrapped, while any failure in deserialization or correction
        /// becomes a ProfileSettingsException with the original as inner exception. Data is
        /// replaced only after both steps succeed, so a damaged file leaves the previous settings
        /// in place.
        /// </summary>
        public void LoadSettings(string fileName)
        {
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    ProfilesSettingsVO ps = null;

                    try
                    {
                        ps = _jsonHelper.Deserialize<ProfilesSettingsVO>(fs);

                        // Runs inside the try so that a profile structure which breaks the
                        // correction pass is also reported as a damaged config.
                        this.CorrectionOfLoadedSettings(ps);
                    }
                    catch (Exception ex)
                    {
                        throw new ProfileSettingsException("profile config is damaged, probably empty", ex);
                    }

                    if (ps == null)
                    {
                        throw new ProfileSettingsException("profile config is damaged, probably empty");
                    }

                    this._settings.Data = ps;
                }
            }
            else
            {
                this._settings.Data = new ProfilesSettingsVO();
            }
        }
        public void SaveSettings()
        {
            SaveSettings(this._FileNameForSave);
        }
        /// <summary>
        /// Stamps the running app version into Data before writing, so each saved file records the
        /// version that wrote it. FileMode.Create overwrites an existing file, and the folder must
        /// already exist.
        /// </summary>
        public void SaveSettings(string fileName)
        {
            this.UpdateVersionNumber();
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                _jsonHelper.Serialize(fs, this._settings.Data);
            }
        }

        void UpdateVersionNumber()
        {
            this._settings.Data.SaveByVersionApp = new ProfileVOs.VersionNumber(
                VersionManager.Current.AppVersion.Major,
                VersionManager.Current.AppVersion.Minor,
                VersionManager.Current.AppVersion.Build);
        }

        /// <summary>
        /// Any error from deleting the file is swallowed. Empty settings are then written back to
        /// the same path, so the file ends up holding an empty profile set; errors from that save
        /// are not caught.
        /// </summary>
        public void ResetProfiles()
        {
            try
            {
                File.Delete(this._FileNameForSave);
            }
            catch
            { }
            this._settings.Data = new ProfilesSettingsVO();
            this.SaveSettings();
        }

        /// <summary>
        /// Entry point for fixes applied to freshly deserialized data before it becomes current; it
        /// contains only the XAdES pass.
        /// </summary>
        void CorrectionOfLoadedSettings(ProfilesSettingsVO ps)
        {
            this.CorrectionOfLoadedSettings_XADES(ps);
        }

        /// <summary>
        /// Turns a stored canonicalization of None into Canonical, so after loading no XAdES
        /// profile keeps None. The other sign settings are left untouched.
        /// </summary>
        private void CorrectionOfLoadedSettings_XADES(ProfilesSettingsVO ps)
        {
            foreach (ProfileXAdESVO p in ps.XAdESProfiles)
            {
                if (p.SignSettings.CanonizationMethod == XAdES.SignSettingsVO.eCanonizationMethod.None)
                {
                    p.SignSettings.CanonizationMethod = XAdES.SignSettingsVO.eCanonizationMethod.Canonical;
                }
            }

        }
    }
} 
