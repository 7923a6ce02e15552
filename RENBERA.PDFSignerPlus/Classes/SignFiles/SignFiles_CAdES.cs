/*
 * Signs one file at a time into a CAdES container beside it. It either creates a new container or
 * adds another signature to an existing one, and can then append revocation validation data. The
 * constructor builds the signing settings from the profile once. SignFile then works out the
 * source and container names, chooses a mode, and runs each step into a new intermediate file,
 * passing the newest path along and deleting the previous one. Every outcome goes into the
 * caller's FileProtokol list, and both logs keep growing until SaveAndFlushLog writes and clears
 * them.
 */
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Cades;
using RENBERA.Signing.Sign.Cades.Logs;
using RENBERA.Signing.Sign.Cades.Settings;
using nsoftware.SecureBlackbox;
using SBBaseClasses;
using System;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// IsBatchMode is false and SignFiles throws, so callers must go through SignFile, one file per
    /// call.
    /// </summary>
    class SignFiles_CAdES : SignFiles_Base, ISignFiles
    {
        //-------------------------------------------------------------------------------------
        public bool IsBatchMode => false;
        /// <summary>
        /// Every CadesSign created here writes into this log and CertValid_Log, so entries pile up
        /// across SignFile calls.
        /// </summary>
        public CAdESLog CAdES_Log { get; private set; } = new CAdESLog();
        public CertValidationLog CertValid_Log { get; private set; } = new CertValidationLog();

        /// <summary>
        /// The caller owns this list; the class only appends one success or error entry per problem
        /// or finished file.
        /// </summary>
        List<FileProtokol> _fileProtokol;
        ProfileCAdESVO _signProfile;
        Certificate _certForSign;

        /// <summary>
        /// Built once from the profile and shared by every CadesSign instance, so changes made in
        /// InitSign_FromProfile affect all steps.
        /// </summary>
        CadesSettings _settings;
        bool _isConsoleMode;

        //-------------------------------------------------------------------------------------
        public SignFiles_CAdES(List<FileProtokol> fileProtokol, ProfileCAdESVO signProfile, Certificate certForSign, bool isConsoleMode)
        {
            _signProfile = signProfile;
            _fileProtokol = fileProtokol;
            _certForSign = certForSign;
            _isConsoleMode = isConsoleMode;
            // Must run after the fields are assigned, because it reads _signProfile.
            InitSign_FromProfile();
        }

        //-------------------------------------------------------------------------------------
        private void InitSign_FromProfile()
        {
            var cadesSettings = SettingsManager.GetSignSettings_FromProfile(_signProfile);

            //pri prvnim podpisu chci cades-T, prvky OcspCrlSettings a validaci CRL ignoruji.
            cadesSettings.CadesType = CadesType.CAdES_T; //prvni podpis bude cades-T
            if (cadesSettings.TSP_Settings.IncludeTSP)
                cadesSettings.CadesType = CadesType.CAdES_T_ES_C; //bude cades-ES-C

            // Copies the global proxy configuration into the CAdES settings, so network calls made
            // while signing use it.
            Classes.GlobalSettings.GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), cadesSettings.ProxySettings);

            _settings = cadesSettings;
            // Runs after the type is chosen, on the same object kept in _settings, so it applies
            // to every later step.
            _settings.OcspCrlSettings.Init_MandatoryOCSPOnly();
        }

        //-------------------------------------------------------------------------------------
        public void SaveAndFlushLog()
        {
            // Writes the logs and then clears them, so a second call writes only what was gathered
            // since the first.
            Helper_Log.Log(CertValid_Log.GetLog());
            Helper_Log.Log_CAdESSigning(CAdES_Log.GetLog());

            CertValid_Log.Clear();
            CAdES_Log.Clear();
        }

        //-------------------------------------------------------------------------------------
        public void SignFiles(string[] files)
        {
            throw new NotSupportedException();
        }

        //-------------------------------------------------------------------------------------
        /// <summary>
        /// Sign, podepisuje jako CAdES.
        /// </summary>
        public void SignFile(string file)
        {
            try
            {
                // If the profile leaves the extension empty, ".CADES" is used; "p7m" would become
                // ".p7m".
                string cadesExt = Helper_GetExtension(_signProfile.SignSettings.CadesNameExtension, ".CADES");

                // Example with ".CADES": "a.pdf" gives source "a.pdf" and container "a.pdf.CADES".
                // Passing "a.pdf.CADES" itself gives the same pair, because the extension test
                // ignores case.
                var f = Get_CadesAndSourceFile(file, cadesExt);

                // Exactly one flag comes back true: add to an existing container, create a new
                // one, or report a name clash.
                var t = Check_HowToSignCades(f.sourceFile, f.cadFile);

                //podepisuju soubor, ktery neni CAdES a jmenuje se stejne jako navrhova prop. promena. Nelze jej prepiset.
                if (t.isCadesErr)
                {
                    _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, $"Soubor \"{f.cadFile}\"uz existuje a neni to CAdES format", null));
                    return;
                }

                // Holds the newest intermediate file. Each step's output replaces it, and the file
                // it held before is deleted.
                string destFile = string.Empty;

                if (t.signAddOther)
                {
                    // The new signature is written to a further file created next to this temp
                    // copy. The real container stays untouched until the final copy.
                    destFile = FileHelper.CreateCopyFileToSystemTemp(f.cadFile, appFolderName: "PDFSignerPlus"); //sign upravuje vychozi soubor, je nutne pracovat nad kopii
                    var stepRes = Sign_AddNewSignature_HandleEx(f.sourceFile, destFile, file);
                    // The step has already logged and recorded its failure, so returning here
                    // skips the success entry and leaves the container as it was.
                    if (stepRes.IsRun_Error)
                        return;

                    Helper_SwapAndDelete(ref destFile, stepRes.NewDestFile);
                }
                else if (t.signAsNew)
                {
                    // Builds a new container in the temp folder from the source file; there is no
                    // earlier intermediate file to delete.
                    var signRes = Sign_AsNewCades_HandleEx(f.sourceFile);
                    if (signRes.IsRun_Error)
                        return;
                    Helper_SwapAndDelete(ref destFile, signRes.NewDestFile);
                }

                //Přidání ověřovacích dat
                if ((_signProfile.SignSettings.TSP_Settings.IncludeTSP) && (_signProfile.SignSettings.TSP_Settings.AddValidationData))
                {
                    // Reads the original file and the current intermediate container, and produces
                    // a new file that has the revocation data added.
                    var stepRes = Sign_AddValidationData_HandleEx(f.sourceFile, destFile, file);
                    if (stepRes.IsRun_Error)
                        return;
                    Helper_SwapAndDelete(ref destFile, stepRes.NewDestFile);
                }

                
                if (t.signAddOther)
                {
                    // A container that already existed is backed up first, under a name that does
                    // not yet exist, such as "a.pdf.CADES.bak".
                    string bakF = FileHelper.FindNotExist_FileName(f.cadFile + ".bak");
                    File.Copy(f.cadFile, bakF);

                }
                // The old container is deleted first, because File.Copy without overwrite throws
                // when the target already exists.
                FileHelper.DeleteFile_NoExeption(f.cadFile);
                File.Copy(destFile, f.cadFile);

                FileHelper.DeleteFile_NoExeption(destFile);


                // A success entry is added only after the final container has been written.
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, file, "Úspěšně podepsáno", null));
            }
            catch (Exception err)
            {
                // SecureBlackbox errors are wrapped by error code before logging. Any failure in
                // SignFile, such as the copy or backup, becomes one error entry for the file.
                var sbErr = err as ESecureBlackboxError;
                if (sbErr != null)
                    err = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(sbErr, true);

                LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{file}\" ", err);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, $"Selhalo podepsání souboru", err));
            }
        }

        //-------------------------------------------------------------------------------------
        private (bool signAddOther, bool signAsNew, bool isCadesErr) Check_HowToSignCades(string origFile, string cadesFile)
        {
            // An existing file under the container name is never overwritten unless its content
            // passes the CAdES format check.
            if (File.Exists(cadesFile))
            {
                //soubor existuje, zkontroluji, zda je to cades format
                if (Check_FileHasCAdESFormat(cadesFile))
                    return (true, false, false); //soubor je CAdES, budu pridavat dalsi podpis k podpisu

                return (false, false, true); //soubor existujem ale neni to CAdESformat. Hlasim uzivteli
            }

            return (false, true, false); //soubor neexistuje, podepisuji novy CAdES
        }

        //-------------------------------------------------------------------------------------
        private StepResult Sign_AddValidationData_HandleEx(string origFile, string cadesFile, string origFileName)
        {
            // The exceptions of each step never escape. On failure the step logs the error,
            // records it in the protocol and returns a StepResult with no new file name; on
            // success it returns the path of the file it wrote.
            LogAppEvents.Get().LogInfo($"Start adding validation data \"{origFileName}\"");
            try
            {
                string newCadesFile = Sign_AddValidationData(origFile, cadesFile);
                LogAppEvents.Get().LogInfo($"End adding validation data file \"{origFileName}\"");
                return new StepResult(true, true, newCadesFile);
            }
            catch (Exception err)
            {
                var sbErr = err as ESecureBlackboxError;
                if (sbErr != null)
                    err = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(sbErr, true);

                LogGlobal.Get().LogError($"Selhalo přidání ověřovacích dat souboru \"{cadesFile}\" ", err);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, $"Selhalo přidání ověřovacích dat do souboru", err));
                return new StepResult(true, false);
            }
        }

        //-------------------------------------------------------------------------------------
        private string Sign_AddValidationData(string origFile, string cadesFile)
        {
            //jmeno noveho souboru
            string destFile = FileHelper.FindNotExist_FileName(cadesFile + ".withValidationData");

            // The container and the original are opened read-only; only the new uniquely named
            // ".withValidationData" file is written.
            using (Stream sourceStream = new FileStream(cadesFile, FileMode.Open, FileAccess.Read))
            using (Stream origStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))
            {
                using (Stream destStream = new FileStream(destFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    // A new CadesSign is made for each step but shares _settings and both logs
                    // with the others.
                    new CadesSign(_settings, CAdES_Log, CertValid_Log).AddRevocationData(sourceStream, origStream, destStream, true);
                }
            }

            return destFile;
        }

        //-------------------------------------------------------------------------------------
        private StepResult Sign_AddNewSignature_HandleEx(string sourceFile, string cadesFile, string origFileName)
        {
            // Same pattern as the validation-data step: log the start, run the step, and turn any
            // exception into an error entry plus a failed StepResult.
            LogAppEvents.Get().LogInfo($"Start signing file \"{origFileName}\"");
            try
            {
                string newCadesFile = Sign_AddNewSignature(sourceFile, cadesFile);
                LogAppEvents.Get().LogInfo($"End signing file \"{origFileName}\"");
                return new StepResult(true, true, newCadesFile);
            }
            catch (Exception err)
            {
                var sbErr = err as ESecureBlackboxError;
                if (sbErr != null)
                    err = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(sbErr, true);

                LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{cadesFile}\" ", err);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, $"Selhalo podepsání souboru", err));
                return new StepResult(true, false);
            }
        }

        //-------------------------------------------------------------------------------------
        private string Sign_AddNewSignature(string origFile, string cadesFile)
        {
            //jmeno noveho souboru
            string destFile = FileHelper.FindNotExist_FileName(cadesFile + ".otherSignature");

            // The output goes to a unique ".otherSignature" file beside the temp copy, so the
            // inputs stay readable and unchanged.
            using (Stream sourceStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))
            using (Stream destStream = new FileStream(cadesFile, FileMode.Open, FileAccess.Read))
            {
                using (Stream finalStream = new FileStream(destFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    // The existing container stream is passed first and the original data second;
                    // the combined result goes to finalStream.
                    new CadesSign(_settings, CAdES_Log, CertValid_Log).AddAnother_Sign(destStream, sourceStream, finalStream, _certForSign);
                }
            }

            return destFile;
        }

        //-------------------------------------------------------------------------------------
        private StepResult Sign_AsNewCades_HandleEx(string origFileName)
        {
            // Wraps the first-signature step with the same logging and error handling as the other
            // steps.
            LogAppEvents.Get().LogInfo($"Start signing file \"{origFileName}\"");
            try
            {
                string newCadesFile = Sign_AsNewCades(origFileName);
                LogAppEvents.Get().LogInfo($"End signing file \"{origFileName}\"");
                return new StepResult(true, true, newCadesFile);
            }
            catch (Exception err)
            {
                var sbErr = err as ESecureBlackboxError;
                if (sbErr != null)
                    err = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(sbErr, true);

                LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{origFileName}\" ", err);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, $"Selhalo podepsání souboru", err));
                return new StepResult(true, false);
            }
        }

        //-------------------------------------------------------------------------------------
        private string Sign_AsNewCades(string origFile)
        {
            // A unique name in the app temp folder avoids clashes with earlier runs.
            // FileMode.CreateNew would throw if the name were taken.
            string tmpF = Path.Combine(FileHelper.GetTempFolder(), "tmpNewCades.cades");
            tmpF = FileHelper.FindNotExist_FileName(tmpF);
            using (Stream sourceStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))
            using (Stream destStream = new FileStream(tmpF, FileMode.CreateNew, FileAccess.ReadWrite))
            {
                new CadesSign(_settings, CAdES_Log, CertValid_Log).Sign(sourceStream, destStream, _certForSign, true, false);
            }

            return tmpF;
        }

    
        //-------------------------------------------------------------------------------------
        /// <summary>
        /// Vraci jestli soubor @file je ve formatu CAdES
        /// </summary>
        private bool Check_FileHasCAdESFormat(string file)
        {
            // The file is opened read-only just for the format check, and the stream is closed
            // before the result is returned.
            using (Stream origFileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return CadesSign.IsCAdESFormat(origFileStream);
            }
        }

        //-------------------------------------------------------------------------------------
        /// <summary>
        /// Vraci jmeno souboru co je podpisovany a jmeno souboru co je CAdES. 
        /// </summary>
        private (
            string sourceFile, //jm soruboru co budu podepisovat
            string cadFile) //jm souboru co bude ve formatu CAdES
            Get_CadesAndSourceFile(string sourceFile, string ext)
        {
            // Only the last extension counts: "a.pdf.cades" matches ".CADES", so the source is
            // taken as "a.pdf" in the same folder.
            if ((Path.HasExtension(sourceFile)) && (string.Compare(Path.GetExtension(sourceFile), ext, true) == 0)) //".CADES"
            {
                //podepisuji jiz podepsanou cadesku
                return (Path.Combine(Path.GetDirectoryName(sourceFile), Path.GetFileNameWithoutExtension(sourceFile)),
                    sourceFile);
            }

            //podepisuji origo soubor
            return (sourceFile,
                    sourceFile + ext);
        }

        //-------------------------------------------------------------------------------------
        /// <summary>
        /// Nahradi jmeno a pak soubor smaze. Kdyz se nepovede smazat soubor, pokracuje to dale.
        /// </summary>
        private void Helper_SwapAndDelete(ref string sourceFile, string destFile)
        {
            // Deletes the previous intermediate file, ignoring errors, then points the caller's
            // variable at the new one through ref.
            FileHelper.DeleteFile_NoExeption(sourceFile);
            sourceFile = destFile;
        }
    }
}
