/*
 * Keeps the list of timestamp server (TSP) entries in memory and stores it as a JSON file. One
 * shared instance is exposed through Current. Callers set a file name, then LoadSettings and
 * SaveSettings read or write the whole TSPSettingsVO through JsonHelper, while the add, update,
 * delete and lookup methods edit the in-memory list in between. Nothing reaches disk until
 * SaveSettings runs, and each save stamps the running app version into the data.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings
{
    /// <summary>
    /// Settings pro TSP
    /// </summary>
    public class TSPSettings
    {
        #region Static values

        public static TSPSettings Current { get; private set; }
        private readonly JsonHelper _jsonHelper;
        private static string _defaultRootProfileFolder;

        #endregion Static values

        private TSPSettingsVO _Settings;

        #region Static constructor
        /// <summary>
        /// In release builds the root folder is the user's local application data folder. In DEBUG
        /// builds Set_DefaultRootProfileFolder replaces it with the assembly's folder, and outside
        /// DEBUG the Conditional attribute removes that call entirely.
        /// </summary>
        static TSPSettings()
        {
            Current = new TSPSettings();
            _defaultRootProfileFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            Set_DefaultRootProfileFolder();
        }
        #endregion

        public TSPSettings()
        {
            _Settings = new TSPSettingsVO();

            // This flag starts false, and Init_JsonHelper_Trace only ever sets it to false, so
            // JSON tracing stays off in both build types.
            bool traceEnabled = false;
            Init_JsonHelper_Trace(ref traceEnabled);

            _jsonHelper = new JsonHelper(traceEnabled);
        }

        #region Debug_Init
        [Conditional("DEBUG")]
        private void Init_JsonHelper_Trace(ref bool enable)
        {
            //Když se globálně zapíne trace, je to hodně informací, takže to na tuto šablonu paušálně povolovat nelze...
            enable = false;
        }

        [Conditional("DEBUG")]
        private static void Set_DefaultRootProfileFolder()
        {
            _defaultRootProfileFolder = FileHelper.GetAssemblyPath();
        }
        #endregion

        #region Persistent Settings

        /// <summary>
        /// Stays empty until Set_FileNameForSave is called; with an empty name, LoadSettings finds
        /// no file and starts from empty settings.
        /// </summary>
        private string _FileNameForSave = String.Empty;

        public void Set_FileNameForSave(string fileName)
        {
            _FileNameForSave = fileName;
        }

        /// <summary>
        /// Creating the folder does nothing if it already exists, so the returned path has an
        /// existing parent directory.
        /// </summary>
        public static string Get_Default_FileForSave()
        {
            string path = System.IO.Path.Combine(_defaultRootProfileFolder, "Renbera/PDFSigner+");
            System.IO.Directory.CreateDirectory(path);
            return System.IO.Path.Combine(path, "TSPSettings.cfg");
        }

        #endregion

        #region TSP settings operations

        public int Get_TSPs_Count()
        {
            return _Settings.TSPs.Count;
        }

        public readonly Guid DefaultTspId = new Guid("57c10b8e-6378-4c69-b34b-b4ed329c6a3d");

        public IEnumerable<(string tspTitle, Guid tspId)> Get_TSPs()
        {
            foreach (TSPVO tsp in _Settings.TSPs)
            {
                yield return (tsp.Name, tsp.Id);
            }
        }

        public void Delete(Guid tspId)
        {
            TSPVO theTSP = _Settings.TSPs.FirstOrDefault(x => x.Id == tspId);
            _Settings.TSPs.Remove(theTSP);
        }

        public TSPVO GetTSP(string name)
        {
            // Matches case-insensitively through string.Compare with ignoreCase and returns the
            // first entry with that name, or null when none matches.
            return _Settings.TSPs.FirstOrDefault(x => string.Compare(x.Name, name, true) == 0);
        }

        public TSPVO GetTSP(Guid id)
        {
            return _Settings.TSPs.FirstOrDefault(x => x.Id == id);
        }




        #endregion

        #region Main operations

        /// <summary>
        /// Načte konfigurci ze zadaného souboru.
        /// </summary>
        public void LoadSettings()
        {
            LoadSettings(_FileNameForSave);
        }

        public void LoadSettings(string fileName)
        {
            // A missing file is not an error; it yields fresh settings with an empty TSP list.
            if (File.Exists(fileName))
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The parsed result replaces _Settings only after both checks pass. A failed
                    // load therefore throws TSPSettingsException and leaves the previous settings
                    // in place, and a null result counts as a failure.
                    TSPSettingsVO tempSettings = null;
                    try
                    {
                        tempSettings = _jsonHelper.Deserialize<TSPSettingsVO>(fs);
                    }
                    catch (Exception ex)
                    {
                        throw new TSPSettingsException("tsp config is damaged, probably empty", ex);
                    }

                    if (tempSettings == null)
                    {
                        throw new TSPSettingsException("tsp config is damaged, probably empty");
                    }

                    _Settings = tempSettings;
                }
            }
            else
            {
                _Settings = new TSPSettingsVO();
            }
        }

        /// <summary>
        /// Uloží aktuální konfiguraci do zadaného souboru
        /// </summary>
        public void SaveSettings()
        {
            SaveSettings(_FileNameForSave);
        }

        /// <summary>
        /// Uloží aktuální konfiguraci do zadaného souboru
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveSettings(string fileName)
        {
            // The version is stamped before writing so that it is part of the saved JSON, and
            // FileMode.Create truncates any existing file.
            UpdateVersionNumber();
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                _jsonHelper.Serialize(fs, _Settings);
            }
        }

        private void UpdateVersionNumber()
        {
            _Settings.SaveByVersionApp = new TSPVOs.VersionNumber(VersionManager.Current.AppVersion.Major, VersionManager.Current.AppVersion.Minor, VersionManager.Current.AppVersion.Build);
        }

        #endregion

        #region Update

        /// <summary>
        /// Entries are matched by Id, and an unknown Id is ignored. Passing ignoreName false also
        /// copies the name, while the stored Id and the TSPData object stay the same.
        /// </summary>
        public void UpdateTSP(TSPVO tsp)
        {
            TSPVO theTSP = _Settings.TSPs.FirstOrDefault(x => x.Id == tsp.Id);

            if (theTSP == null) return;

            theTSP.Fill_From(tsp, false);
        }

        #endregion

        #region Add

        public Guid AddDefaultTSP(Guid? myId)
        {
            TSPVO newTSP = new TSPVO();
            // A caller-supplied Id is used as given, and null gets a newly generated one.
            newTSP.Id = (myId != null) ? myId.Value : SequenceGuid.Generate();
            newTSP.Name = "Testovací časové razítko";
            newTSP.TSPData.LoginType = TSPDataVO.eTSPLoginType.LoginPass;
            newTSP.TSPData.TSP_Login = "demoTSA";
            newTSP.TSPData.TSP_Pass = "<TSA_DEMO_PASSWORD>";
            newTSP.TSPData.TSP_Url = "https://demo.postsignum.cz:444/DEMO-TSS/HttpTspServer/";
            _Settings.TSPs.Add(newTSP);

            return newTSP.Id;
        }

        /// <summary>
        /// Only Id and Name are set, so TSPData keeps the TSPDataVO defaults of LoginPass and
        /// SHA256.
        /// </summary>
        public Guid Add_NewTSP(string name)
        {
            TSPVO newTSP = new TSPVO();
            newTSP.Id = SequenceGuid.Generate();
            newTSP.Name = name;
            _Settings.TSPs.Add(newTSP);
            return newTSP.Id;
        }

        #endregion
    }
}
