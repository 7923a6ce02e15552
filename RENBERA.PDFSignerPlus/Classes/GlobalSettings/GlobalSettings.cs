/*
 * Holds the application-wide settings in one shared instance and moves them between memory and a
 * JSON file. The static constructor creates Current and sets the local application data folder as
 * the root. Callers set a file name with Set_FileNameForSave and then call the parameterless
 * LoadSettings and SaveSettings, which both use that name. Readers get copies through Get_Proxy
 * and Get_VersionApp, and writers copy values in through the Update methods, so only loading
 * replaces the stored objects.
 */
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using System;
using System.Diagnostics;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.GlobalSettings
{
    public class GlobalSettings
    {
        /// <summary>
        /// Serializer used by both load and save, created once per instance with the trace flag
        /// from the constructor.
        /// </summary>
        private JsonHelper _jsonHelper;
        private static string _defaultRootFolder;
        private GlobalSettingsVO _Settings;

        public static GlobalSettings Current { get; private set; }

        static GlobalSettings()
        {
            Current = new GlobalSettings();
            _defaultRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined; it changes the root from
        /// local application data to the assembly path.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Set_DefaultRootProfileFolder()
        {
            _defaultRootFolder = FileHelper.GetAssemblyPath();
        }

        /// <summary>
        /// Empty until Set_FileNameForSave is called. With an empty name the parameterless load
        /// finds no file and falls back to defaults, while the parameterless save fails because
        /// FileStream rejects an empty path.
        /// </summary>
        private string _FileNameForSave = string.Empty;

        public GlobalSettings()
        {
            _Settings = new GlobalSettingsVO();
            bool trace = false;
            Init_JsonHelper_Trace(ref trace);
            _jsonHelper = new JsonHelper(trace);
        }

        [Conditional("DEBUG")]
        private void Init_JsonHelper_Trace(ref bool trace)
        {
            trace = false;
        }

        public void Set_FileNameForSave(string fileName)
        {
            _FileNameForSave = fileName;
        }

        public static string Get_Default_FileForSave()
        {
            // Creates the folder if it is missing and does nothing if it exists, so the returned
            // path can be written at once.
            string dir = Path.Combine(_defaultRootFolder, "Renbera/PDFSigner+");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "GlobalSettings.cfg");
        }

        public ProxySettingsVO Get_Proxy()
        {
            // Returns a copy, so the caller's edits do not reach the stored settings until they
            // are passed to Update_Proxy.
            return _Settings.ProxySettings.Clone();
        }

        public VersionAppVO Get_VersionApp()
        {
            return _Settings.VersionApp.Clone();
        }

        public void LoadSettings()
        {
            LoadSettings(_FileNameForSave);
        }

        public void LoadSettings(string fileName)
        {
            // A missing file is not an error: the settings reset to a fresh default object.
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    GlobalSettingsVO deserResult = null;
                    try
                    {
                        deserResult = _jsonHelper.Deserialize<GlobalSettingsVO>(fs);
                    }
                    catch (Exception ex)
                    {
                        // Any parse failure is rewrapped so callers handle one exception type,
                        // with the original kept as the inner exception.
                        throw new GlobalSettingsException("Global config is damaged, probably empty", ex);
                    }
                    // An empty file can deserialize to null instead of throwing, so that case is
                    // checked separately.
                    if (deserResult == null)
                    {
                        throw new GlobalSettingsException("Global config is damaged, probably empty");
                    }
                    _Settings = deserResult;
                    // Replaces a VersionApp that the file set to null with an empty one.
                    _Settings.CorrectSettings();
                }
            }
            else
            {
                _Settings = new GlobalSettingsVO();
            }
        }

        public void SaveSettings()
        {
            SaveSettings(_FileNameForSave);
        }

        public void SaveSettings(string fileName)
        {
            // Stamps the running app version before writing, so each saved file records which
            // version produced it.
            UpdateVersionNumber();
            // FileMode.Create truncates an existing file, so the whole file is rewritten on every
            // save.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                _jsonHelper.Serialize(fs, _Settings);
            }
        }

        private void UpdateVersionNumber()
        {
            _Settings.SaveByVersionApp = new VOs.VersionNumber(VersionManager.Current.AppVersion.Major, VersionManager.Current.AppVersion.Minor, VersionManager.Current.AppVersion.Build);
        }

        public void Update_Proxy(ProxySettingsVO data)
        {
            // Copies field by field into the existing object instead of keeping a reference to
            // data, so later changes by the caller do not leak in.
            _Settings.ProxySettings.Fill_From(data);
        }

        public void Update_VersionApp(VersionAppVO data)
        {
            _Settings.VersionApp.Fill_From(data);
        }
    }
}
