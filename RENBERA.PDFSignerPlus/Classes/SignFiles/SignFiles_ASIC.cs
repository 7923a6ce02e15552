/*
 * Signs files as ASiC containers in one of two modes fixed at construction. In single mode, each
 * file is replaced in place by its signed container. In batch mode, all files go into one new
 * container. The worker chooses the mode, and only the matching method may be called; the other
 * one throws NotImplementedException. Settings are built once from the profile, every ASICSign
 * instance writes into ASIC_Log, and SaveAndFlushLog writes that log out and clears it. Results
 * are added to the protocol list shared with SignFilesWorker.
 */
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.ASIC;
using RENBERA.Signing.Sign.ASIC.Logs;
using nsoftware.SecureBlackbox;
using SBBaseClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

internal class SignFiles_ASIC : SignFiles_Base, ISignFiles
{
    /// <summary>
    /// This default is passed with the profile's extension setting to Helper_GetExtension, both
    /// here and in SignFilesWorker when it looks for existing containers.
    /// </summary>
    public const string CONST_Default_AsiceExtension = ".ASICE";

    private List<FileProtokol> _fileProtokol;
    private ProfileASICVO _signProfile;
    private Certificate _certForSign;
    private Signing.Sign.ASIC.Settings.ASICSettings _settings;
    private bool _isConsoleMode;
    private bool _isBatchMode;

    // log
    public ASICLog ASIC_Log { get; private set; } = new ASICLog();

    public bool IsBatchMode { get { return _isBatchMode; } }

    public SignFiles_ASIC(List<FileProtokol> fileProtokol, ProfileASICVO signProfile, Certificate certForSign, bool isConsoleMode, bool batchMode)
    {
        _signProfile = signProfile;
        _fileProtokol = fileProtokol;
        _certForSign = certForSign;
        _isConsoleMode = isConsoleMode;
        _isBatchMode = batchMode;
        InitSign_FromProfile();
    }

    /// <summary>
    /// The level is Baseline-T, raised to Baseline-LT when the profile includes a TSP. The global
    /// proxy settings are copied in.
    /// </summary>
    private void InitSign_FromProfile()
    {
        var settings = SettingsManager.GetSignSettings_FromProfile(_signProfile);
        settings.SignatureLevel = ASICLevel.Baseline_T;
        if (settings.TSP_Settings.IncludeTSP)
        {
            settings.SignatureLevel = ASICLevel.Baseline_LT;
        }

        GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), settings.ProxySettings);

        _settings = settings;
    }

    public void SaveAndFlushLog()
    {
        // save
        Helper_Log.Log_ASICSigning(ASIC_Log.GetLog());
        // next log
        ASIC_Log.Clear();
    }

    public void SignFile(string file)
    {
        if (_isBatchMode) { throw new NotImplementedException(); }
        try
        {
            LogAppEvents.Get().LogInfo($"Start signing file \"{file}\"");
            
            // A temporary copy is signed, so the original stays untouched until signing has
            // succeeded.
            string tmpFileNameOrigFile = FileHelper.CreateCopyFileToSystemTemp(file, "PDFSignerPlus");
            string tempDir = FileHelper.GetTempFolder();
            string newFileName = Path.Combine(tempDir, $"tmpDestAsice.asice");
            newFileName = FileHelper.FindNotExist_FileName(newFileName);

            using (var inStream = new FileStream(tmpFileNameOrigFile, FileMode.Open, FileAccess.Read))  // Open the file to be signed
            {
                // CreateNew throws instead of overwriting if the name is already taken.
                using (var outStream = new FileStream(newFileName, FileMode.CreateNew, FileAccess.ReadWrite))  // Create the output signed file
                {
                    var signer = new ASICSign(_settings, ASIC_Log);
                    signer.Sign(inStream, outStream, _certForSign);
                }
            }

            // The optional backup is made before the signed container overwrites the original.
            if (_signProfile.SignSettings.CreateBackupBeforeSign) { Helper_CreateCopyfile(file); }
            File.Copy(newFileName, file, overwrite: true);
            FileHelper.DeleteFile_NoExeption(newFileName);
            FileHelper.DeleteFile_NoExeption(tmpFileNameOrigFile);

            LogAppEvents.Get().LogInfo($"End signing file \"{file}\"");
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, file, "Úspěšně podepsáno", null));
        }
        catch (Exception ex)
        {
            if (ex is ESecureBlackboxError esb)
            {
                ex = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(esb, addRestartAdvice: true);
            }
            LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{file}\" ", ex);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Selhalo podepsání souboru", ex));
        }
    }

    public void SignFiles(string[] files)
    {
        if (!_isBatchMode) { throw new NotImplementedException(); }
        try
        {
            // The container's extension comes from the profile setting with .ASICE as the default.
            // It is used both for the temp file and for the final name.
            string extASIC = Helper_GetExtension(_signProfile.SignSettings.ASICNameExtension, CONST_Default_AsiceExtension);

            string tempDir = FileHelper.GetTempFolder();
            string newFileName = Path.Combine(tempDir, $"tmpNewASIC{extASIC}");
            newFileName = FileHelper.FindNotExist_FileName(newFileName);

            LogAppEvents.Get().LogInfo($"Start signing file \"{newFileName}\"");

            using (var outStream = new FileStream(newFileName, FileMode.CreateNew, FileAccess.ReadWrite))  // Create the output signed file
            {
                var signer = new ASICSign(_settings, ASIC_Log);
                signer.Sign(files, outStream, _certForSign);
            }

            // The container goes into the folder of the shallowest file and is named after that
            // folder. Example: for C:\a\x.pdf and C:\a\b\y.pdf, C:\a\x.pdf is chosen, so the
            // result is C:\a\a.ASICE, passed through FindNotExist_FileName.
            string shortestPath = Helper_GetShortesPath(files);
            string parentDir = new DirectoryInfo(Path.GetDirectoryName(shortestPath)!).Name;
            string newName = Path.Combine(Path.GetDirectoryName(shortestPath)!, $"{parentDir}{extASIC}");
            newName = FileHelper.FindNotExist_FileName(newName);
            File.Copy(newFileName, newName);
            FileHelper.DeleteFile_NoExeption(newFileName);

            LogAppEvents.Get().LogInfo($"End signing file \"{newFileName}\"");
            // One entry covers the whole batch, with all file names joined by newlines as its
            // File.
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, string.Join("\n", files), "Úspěšně podepsáno", null));
        }
        catch (Exception ex)
        {
            if (ex is ESecureBlackboxError esb)
            {
                ex = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(esb, addRestartAdvice: true);
            }
            LogGlobal.Get().LogError($"Selhalo podepsání dávky souborů \"{string.Join(",",files)}\" ", ex);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, string.Join("\n", files), "Selhalo podepsání dávky souborů", ex));
        }
    }

    /// <summary>
    /// Depth is the number of backslashes. The strict comparison keeps the first file on a tie, and
    /// an empty array yields an empty string.
    /// </summary>
    private string Helper_GetShortesPath(string[] files)
    {
        int mostShortPath = int.MaxValue;
        string mostShortPathName = string.Empty;
        foreach (string f in files)
        {
            int countPath = f.Count(x => (x == '\\'));
            if (countPath < mostShortPath)
            {
                mostShortPathName = f;
                mostShortPath = countPath;
            }
        }

        return mostShortPathName;
    }

    /// <summary>
    /// Copies report.pdf to report.bak.pdf in the same folder, passing that name through
    /// FindNotExist_FileName first, and returns the path used.
    /// </summary>
    private static string Helper_CreateCopyfile(string fileName)
    {
        var newfile = Path.GetFileNameWithoutExtension(fileName);
        var newext = Path.GetExtension(fileName);

        string newFilePath = FileHelper.FindNotExist_FileName(Path.Combine(Path.GetDirectoryName(fileName)!, newfile + ".bak" + newext));
        File.Copy(fileName, newFilePath);

        return newFilePath;
    }

}
