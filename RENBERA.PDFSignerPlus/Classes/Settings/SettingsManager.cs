using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.Sign.ASIC.Settings;
using RENBERA.Signing.Sign.Cades.Settings;
using RENBERA.Signing.Sign.Xades.Settings;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MTspSettings = RENBERA.Signing.Sign.MessageTimestamper.Settings.Settings;
using Profiles = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
using TSPs = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings;

namespace RENBERA.PDFSignerPlus.Classes.Settings
{
    /// <summary>
    /// Nastavení podpisu z profilů (včetně dat TSP serveru), výchozí profily a kontroly před smazáním.
    /// </summary>
    public static class SettingsManager
    {
        /// <summary>
        /// Default title and note of each profile type, filled once in the static constructor; both
        /// maps hold the same keys.
        /// </summary>
        public static readonly TypeMapper<ProfileHelper.ProfileType, string> MapDefaultProfileTitle = new TypeMapper<ProfileHelper.ProfileType, string>();
        public static readonly TypeMapper<ProfileHelper.ProfileType, string> MapDefaultProfileNote = new TypeMapper<ProfileHelper.ProfileType, string>();

        static SettingsManager()
        {
            Add_Default(ProfileHelper.ProfileType.PAdES_BES, "PDF - základní podpis", "Podpis PDF dokumentu bez časového razítka (PAdES-B).");
            Add_Default(ProfileHelper.ProfileType.PAdES_T, "PDF - podpis s časovým razítkem", "Podpis PDF dokumentu s časovým razítkem (PAdES-T).");
            Add_Default(ProfileHelper.ProfileType.PAdES_LT, "PDF - podpis pro dlouhodobé ověření", "Podpis PDF dokumentu s časovým razítkem a ověřovacími daty (PAdES-LT).");
            Add_Default(ProfileHelper.ProfileType.CAdES_BES, "CAdES - základní podpis", "Podpis libovolného souboru do samostatného souboru .CADES.");
            Add_Default(ProfileHelper.ProfileType.XAdES_BES, "XAdES - základní podpis", "Podpis XML dokumentu (XAdES).");
            Add_Default(ProfileHelper.ProfileType.XAdES_T, "XAdES - podpis s časovým razítkem", "Podpis XML dokumentu s časovým razítkem (XAdES-T).");
            Add_Default(ProfileHelper.ProfileType.ASiCE_CAdES_BES, "ASiC-E - základní podpis", "Podpis souborů do kontejneru .ASICE.");
            Add_Default(ProfileHelper.ProfileType.ASiCE_CAdES_T, "ASiC-E - podpis s časovým razítkem", "Podpis souborů do kontejneru .ASICE s časovým razítkem.");
            Add_Default(ProfileHelper.ProfileType.ABOK, "ABOK", "Podpis souborů .pla pro ABOK (.ep1, .ep2).");
            Add_Default(ProfileHelper.ProfileType.ZPMZ, "ZPMZ", "Podpis záznamu podrobného měření změn (Overeni.txt).");
        }

        /// <summary>
        /// Adds to both maps together so a title never exists without its note.
        /// </summary>
        static void Add_Default(ProfileHelper.ProfileType type, string title, string note)
        {
            MapDefaultProfileTitle.Add(type, title);
            MapDefaultProfileNote.Add(type, note);
        }

        #region Nastavení podpisu z profilu

        /// <summary>
        /// Profile values are mapped first because that call creates the settings object; the TSP
        /// step then fills its TSP_Settings. With IncludeTSP off, no TSPId, or an id no longer in
        /// the TSP list, no TSP data is written.
        /// </summary>
        public static SignSettings GetSignSettings_FromProfile(ProfilePAdESVO profile)
        {
            SignSettings settings = ProfileMapping.MapProfileTo_SignSettings(profile);
            TSPMapping.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings.TSP_Settings);
            return settings;
        }

        public static CadesSettings GetSignSettings_FromProfile(ProfileCAdESVO profile)
        {
            CadesSettings settings = ProfileMapping_CAdES.MapProfileTo_SignSettings(profile);
            TSPMapping.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings.TSP_Settings);
            return settings;
        }

        /// <summary>
        /// ABOK settings get no TSP step.
        /// </summary>
        public static CadesSettings GetSignSettings_FromProfile(ProfileABOKVO profile)
        {
            return ProfileMapping_ABOK.MapProfileTo_SignSettings(profile);
        }

        public static ASICSettings GetSignSettings_FromProfile(ProfileASICVO profile)
        {
            ASICSettings settings = ProfileMapping_ASIC.MapProfileTo_SignSettings(profile);
            TSPMapping.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings.TSP_Settings);
            return settings;
        }

        /// <summary>
        /// The XAdES TSP mapper takes the whole settings object and returns the same instance.
        /// </summary>
        public static XAdESSettings GetSignSettings_FromProfile(ProfileXAdESVO profile)
        {
            XAdESSettings settings = ProfileMapping_XAdES.MapProfileTo_SignSettings(profile);
            return TSPMappingXAdES.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings);
        }

        public static CadesSettings GetSignSettings_FromProfile(ProfileZPMZVO profile)
        {
            CadesSettings settings = ProfileMapping_ZPMZ.MapProfileTo_SignSettings(profile);
            TSPMapping.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings.TSP_Settings);
            return settings;
        }

        /// <summary>
        /// Same TSP step as the CAdES variant, for the message timestamp settings of a ZPMZ
        /// profile.
        /// </summary>
        public static MTspSettings GetSignSettingsMTsp_FromProfile(ProfileZPMZVO profile)
        {
            MTspSettings settings = ProfileMapping_ZPMZ.MapProfileTo_SignSettingsMTsp(profile);
            TSPMapping.MapProfileTo_SignSettings(Get_TSP(profile.SignSettings.TSP_Settings.IncludeTSP, profile.SignSettings.TSP_Settings.TSPId), settings.TSP_Settings);
            return settings;
        }

        /// <summary>
        /// Null when TSP is off or no id is set; GetTSP also gives null for an unknown id.
        /// </summary>
        static TSPVO Get_TSP(bool includeTSP, Guid? tspId)
        {
            return includeTSP && tspId.HasValue ? TSPs.Current.GetTSP(tspId.Value) : null;
        }

        #endregion

        #region Výchozí profily

        /// <summary>
        /// Bez PAdES profilu (první start): výchozí TSP server a PAdES profily B, T, LT; B je aktivní.
        /// </summary>
        public static void AddDefaultProfileIfNotExist()
        {
            Profiles profiles = Profiles.Current;
            // Runs only when there is no PAdES profile at all; otherwise nothing changes, not even
            // the TSP list.
            if (profiles.PAdESManipulator.Count > 0)
            {
                return;
            }

            TSPs tsps = TSPs.Current;
            // The default TSP has a fixed id, so it is added only if absent; AddDefaultTSP does
            // not check for a duplicate itself.
            if (tsps.GetTSP(tsps.DefaultTspId) == null)
            {
                tsps.AddDefaultTSP(tsps.DefaultTspId);
            }

            // Only the T and LT profiles point to the default TSP; B has none.
            Guid idB = profiles.PAdESManipulator.AddDefaultProfile_B();
            profiles.PAdESManipulator.Get(profiles.PAdESManipulator.AddDefaultProfile_T()).SignSettings.TSP_Settings.TSPId = tsps.DefaultTspId;
            profiles.PAdESManipulator.Get(profiles.PAdESManipulator.AddDefaultProfile_LT()).SignSettings.TSP_Settings.TSPId = tsps.DefaultTspId;
            // An already active profile is kept.
            if (profiles.GetActiveProfile() == null)
            {
                profiles.SetActiveProfile(idB);
            }

            // TSPs are written before profiles so the saved profiles never refer to a TSP missing
            // from the TSP file.
            tsps.SaveSettings();
            profiles.SaveSettings();
        }

        /// <summary>
        /// Výchozí profil pro každý typ verze Pro, který žádný profil nemá.
        /// </summary>
        public static void AddProProfilesIfAnyExist()
        {
            Profiles profiles = Profiles.Current;
            // One default profile for each type that has none; PAdES is left to
            // AddDefaultProfileIfNotExist. Settings are saved even when nothing was added.
            if (profiles.CAdESManipulator.Count == 0) profiles.CAdESManipulator.AddDefaultProfile();
            if (profiles.ASICManipulator.Count == 0) profiles.ASICManipulator.AddDefaultProfile();
            if (profiles.XAdESManipulator.Count == 0) profiles.XAdESManipulator.AddDefaultProfile();
            if (profiles.ABOKManipulator.Count == 0) profiles.ABOKManipulator.AddDefaultProfile();
            if (profiles.ZPMZManipulator.Count == 0) profiles.ZPMZManipulator.AddDefaultProfile();
            profiles.SaveSettings();
        }

        #endregion

        #region Kontroly před smazáním

        /// <summary>
        /// Profil nelze smazat, pokud je používán jinde v aplikaci (úlohy LT archivace).
        /// </summary>
        public static bool CanProfileDelete(Guid profileId)
        {
            // Archivation tasks keep the profile id as text, so it is compared with Guid.ToString
            // ignoring case. Without the database file every profile may be deleted.
            return !Get_ArchivationTasks().Any(x => string.Compare(x.SignBeforeArchivation_ProfileId, profileId.ToString(), true) == 0);
        }

        /// <summary>
        /// TSP server nelze smazat, pokud ho používá některý profil nebo úloha LT archivace.
        /// </summary>
        public static bool CanTSPDelete(Guid tspId)
        {
            // The Guid converts to Guid?, so profiles with a null TSPId never match.
            return !Get_ProfileTSPIds().Contains(tspId)
                && !Get_ArchivationTasks().Any(x => string.Compare(x.TSPId, tspId.ToString(), true) == 0);
        }

        /// <summary>
        /// Lazy sequence of each profile's TSPId, nulls included. ABOK and any other unlisted type
        /// yield nothing.
        /// </summary>
        static IEnumerable<Guid?> Get_ProfileTSPIds()
        {
            Profiles p = Profiles.Current;
            foreach (var item in p.Get_Profiles())
            {
                switch (item.pType)
                {
                    case ProfileWrapper.ProfileType.PAdES: yield return p.PAdESManipulator.Get(item.profileId).SignSettings.TSP_Settings.TSPId; break;
                    case ProfileWrapper.ProfileType.CAdES: yield return p.CAdESManipulator.Get(item.profileId).SignSettings.TSP_Settings.TSPId; break;
                    case ProfileWrapper.ProfileType.ASIC: yield return p.ASICManipulator.Get(item.profileId).SignSettings.TSP_Settings.TSPId; break;
                    case ProfileWrapper.ProfileType.XAdES: yield return p.XAdESManipulator.Get(item.profileId).SignSettings.TSP_Settings.TSPId; break;
                    case ProfileWrapper.ProfileType.ZPMZ: yield return p.ZPMZManipulator.Get(item.profileId).SignSettings.TSP_Settings.TSPId; break;
                }
            }
        }

        static ArchivationTaskVO[] Get_ArchivationTasks()
        {
            // bez databáze LT archivace (té, kterou factory použije, i dosud neotevřené) nejsou žádné úlohy
            if (!File.Exists(SQLiteContextFactory.DBFile))
            {
                return Array.Empty<ArchivationTaskVO>();
            }
            // GetAll returns an array, so the tasks stay usable after the context is disposed.
            using (DBContext db = SQLiteContextFactory.Create(true))
            {
                return ArchivationTaskBO.GetAll(db);
            }
        }

        #endregion
    }
}
