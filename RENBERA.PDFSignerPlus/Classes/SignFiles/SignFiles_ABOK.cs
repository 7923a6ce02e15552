/*
 * Signs .pla files one at a time as CAdES and writes each signature next to its source as name.ep1
 * or name.ep2. Every outcome is added to the protocol list shared with SignFilesWorker. The
 * constructor builds the CAdES settings once; every CadesSign instance then writes into the same
 * two logs, which SaveAndFlushLog writes out and clears after each file. Each file is signed into
 * a temporary file first and copied to its destination only after signing succeeds. IsBatchMode is
 * false, so the worker calls only SignFile.
 */
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Cades;
using RENBERA.Signing.Sign.Cades.Logs;
using nsoftware.SecureBlackbox;
using SBBaseClasses;
using System;
using System.Collections.Generic;
using System.IO;


namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

internal class SignFiles_ABOK : SignFiles_Base, ISignFiles
{
    /// <summary>
    /// This is the base of the destination extension; a number is appended to give .ep1 or .ep2.
    /// </summary>
    private const string CONST_FileEx = ".ep";
    private List<FileProtokol> _fileProtokol;
    private ProfileABOKVO _signProfile;
    private Certificate _certForSign;
    private Signing.Sign.Cades.Settings.CadesSettings _settings;
    private bool _isConsoleMode;

    // log
    public CAdESLog CAdES_Log { get; private set; } = new CAdESLog();
    public CertValidationLog CertValid_Log { get; private set; } = new CertValidationLog();

    public bool IsBatchMode { get { return false; } }

    public SignFiles_ABOK(List<FileProtokol> fileProtokol, ProfileABOKVO signProfile, Certificate certForSign, bool isConsoleMode)
    {
        _signProfile = signProfile;
        _fileProtokol = fileProtokol;
        _certForSign = certForSign;
        _isConsoleMode = isConsoleMode;
        InitSign_FromProfile();
    }

    /// <summary>
    /// The level is CAdES-T, raised to CAdES-XL when the profile's timestamp settings include a
    /// TSP. The global proxy is copied in, and Init_MandatoryOCSPOnly is then applied to the
    /// OCSP/CRL settings.
    /// </summary>
    private void InitSign_FromProfile()
    {
        var settings = SettingsManager.GetSignSettings_FromProfile(_signProfile);
        settings.CadesType = Signing.Sign.Cades.CadesType.CAdES_T;
        if (settings.TSP_Settings.IncludeTSP)
        {
            settings.CadesType = Signing.Sign.Cades.CadesType.CAdES_XL;
        }

        GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), settings.ProxySettings);
        _settings = settings;

        _settings.OcspCrlSettings.Init_MandatoryOCSPOnly();
    }

    /// <summary>
    /// Writes the certificate-validation log and the CAdES signing log collected since the last
    /// call. It then clears both, so the next file starts with empty logs.
    /// </summary>
    public void SaveAndFlushLog()
    {
        // save
        Helper_Log.Log(CertValid_Log.GetLog());
        Helper_Log.Log_CAdESSigning(CAdES_Log.GetLog());
        // next log
        CertValid_Log.Clear();
        CAdES_Log.Clear();
    }

    public void SignFiles(string[] files)
    {
        throw new NotImplementedException();
    }

    public void SignFile(string file)
    {
        try
        {
            // Only the .pla extension is accepted, compared case-insensitively. Any other file
            // gets an Error entry and is skipped.
            if (string.Compare(Path.GetExtension(file), ".pla", ignoreCase: true) != 0)
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Soubor \"" + file + "\" není podporovaného .pla typu.", null));
                return;
            }

            var outputFileProp = CreateDestFileName(file);
            // An existing destination is never overwritten; the file is recorded as an Error
            // instead.
            if (outputFileProp.Exist)
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Soubor \"" + outputFileProp.FileName + "\"uz existuje", null));
                return;
            }

            // Sign_AsNewCades_HandleEx has already logged and recorded any failure, so this method
            // only returns, which avoids a second entry.
            var trySignResult = this.Sign_AsNewCades_HandleEx(file);
            if (trySignResult.IsRun_Error)
            {
                return;
            }

            // File.Copy without overwrite throws if the destination exists by now, and the catch
            // below records that error.
            File.Copy(trySignResult.NewDestFile!, outputFileProp.FileName);
            FileHelper.DeleteFile_NoExeption(trySignResult.NewDestFile);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, file, "Úspěšně podepsáno", null));
        }
        catch (Exception ex)
        {
            // A SecureBlackbox error is replaced by an exception whose message comes from its
            // error code, with restart advice added, before it is logged and recorded.
            if (ex is ESecureBlackboxError esb)
            {
                ex = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(esb, addRestartAdvice: true);
            }
            LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{file}\" ", ex);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Selhalo podepsání souboru", ex));
        }
    }

    /// <summary>
    /// Maps the profile's destination-extension setting to a file name plus whether that file
    /// already exists. An unknown setting throws MissingMemberException, which SignFile catches.
    /// </summary>
    private (string FileName, bool Exist) CreateDestFileName(string fileName)
    {
        if (_signProfile.SignSettings.DestExtension == SignSettingsVO.eDestExtension.Automatic)
        {
            return CreateDestFileName_Automatic(fileName);
        }
        else if (SignSettingsVO.eDestExtension.ep1 == _signProfile.SignSettings.DestExtension)
        {
            return CreateDestFileName_ExistEp(fileName, 1);
        }
        else if (SignSettingsVO.eDestExtension.ep2 == _signProfile.SignSettings.DestExtension)
        {
            return CreateDestFileName_ExistEp(fileName, 2);
        }
        else
        {
            throw new MissingMemberException($"{_signProfile.SignSettings.DestExtension}");
        }
    }

    /// <summary>
    /// Tries .ep1, then .ep2. Example for C:\d\plan.pla: if C:\d\plan.ep1 is free, it is returned
    /// with false. If only that file exists, C:\d\plan.ep2 is returned with false. If both exist,
    /// the third pass hits the limit and C:\d\plan.ep2 is returned with true.
    /// </summary>
    private (string FileName, bool Exist) CreateDestFileName_Automatic(string fileName)
    {
        string fileNameOnly = Path.Combine(Path.GetDirectoryName(fileName)!, Path.GetFileNameWithoutExtension(fileName));
        int number = 1;
        string newFileName = string.Empty;
        bool isOverlimit = false;

        do
        {
            // The loop stops before a third name is built, so only .ep1 and .ep2 are ever checked.
            if (number >= 3)
            {
                isOverlimit = true;
                break;
            }

            newFileName = fileNameOnly + CONST_FileEx + number;
            number++;
        } while (File.Exists(newFileName));
        if (isOverlimit)
        {
            return (newFileName, true);
        }
        else
        {
            return (newFileName, false);
        }
    }

    /// <summary>
    /// Builds the fixed .ep1 or .ep2 name and reports whether it exists, with no fallback to the
    /// other number.
    /// </summary>
    private (string FileName, bool Exist) CreateDestFileName_ExistEp(string fileName, int number)
    {
        string fileNameOnly = Path.Combine(Path.GetDirectoryName(fileName)!, Path.GetFileNameWithoutExtension(fileName));
        string newFileName = fileNameOnly + CONST_FileEx + number;
        
        if (File.Exists(newFileName))
        {
            return (newFileName, true);
        }
        else
        {
            return (newFileName, false);
        }
    }

    /// <summary>
    /// Adds a signature to an existing CAdES file. It reads the original data and the existing
    /// signature, then writes the result to a new file beside cadesFile, whose name starts with
    /// cadesFile plus .otherSignature.
    /// </summary>
    private string Sign_AddNewSignature(string origFile, string cadesFile)
    {
        string newFileName = FileHelper.FindNotExist_FileName(cadesFile + ".otherSignature");

        using (var inStreamDataFile = new FileStream(origFile, FileMode.Open, FileAccess.Read))  // Open the file to be signed
        {
            using (var inStreamCades = new FileStream(cadesFile, FileMode.Open, FileAccess.Read))  // Open the existing signature
            {
                using (var outStream = new FileStream(newFileName, FileMode.Create, FileAccess.ReadWrite))  // Create the output signed file
                {
                    var signer = new CadesSign(_settings, CAdES_Log, CertValid_Log);
                    signer.AddAnother_Sign(inStreamCades, inStreamDataFile, outStream, _certForSign); // Attempt to add Cades signature
                }
            }
        }

        return newFileName;
    }

    /// <summary>
    /// Wraps Sign_AsNewCades. On success it returns the temp file path. On failure it logs, adds
    /// the Error entry, and returns WasRun true with Success false, so IsRun_Error is set.
    /// </summary>
    private StepResult Sign_AsNewCades_HandleEx(string origFileName)
    {
        LogAppEvents.Get().LogInfo($"Start signing file \"{origFileName}\"");
        try
        {
            string fileNameNewCades = Sign_AsNewCades(origFileName);

            LogAppEvents.Get().LogInfo($"End signing file \"{origFileName}\"");
            return new StepResult(true, true, fileNameNewCades);
        }
        catch (Exception ex)
        {
            if (ex is ESecureBlackboxError esb)
            {
                ex = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(esb, addRestartAdvice: true);
            }
            LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{origFileName}\" ", ex);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhalo podepsání souboru", ex));
            return new StepResult(true, false);
        }
    }

    /// <summary>
    /// Signs the original into a new file in the temp folder. CreateNew makes the open throw rather
    /// than overwrite if that name is taken. The caller copies the result to its destination and
    /// deletes it.
    /// </summary>
    private string Sign_AsNewCades(string origFile)
    {
        string tempDir = FileHelper.GetTempFolder();
        string newFileName = FileHelper.FindNotExist_FileName(Path.Combine(tempDir, $"tmpNewCades.cades"));

        using (var inStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))  // Open the file to be signed
        {
            using (var outStream = new FileStream(newFileName, FileMode.CreateNew, FileAccess.ReadWrite))  // Create the output signed file
            {
                var signer = new CadesSign(_settings, CAdES_Log, CertValid_Log);
                signer.Sign(inStream, outStream, _certForSign, true, false);
            }
        }

        return newFileName;
    }

    /// <summary>
    /// Reports whether CadesSign recognises the file's content as CAdES.
    /// </summary>
    private bool Check_FileHasCAdESFormat(string file)
    {
        using (var inStream = new FileStream(file, FileMode.Open, FileAccess.Read))  // Open the file to be checked
        {
            return CadesSign.IsCAdESFormat(inStream);
        }
    }

}
