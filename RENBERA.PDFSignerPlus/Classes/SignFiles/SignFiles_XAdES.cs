/*
 * Signs one file at a time as XAdES using settings built once from the profile in the constructor.
 * SignFile checks that enveloped or enveloping input is well-formed XML, then signs a copy of it
 * in the system temp folder. For External signing the result is written next to the source under
 * an added extension. Otherwise the source is overwritten, after an optional .bak copy. Each
 * outcome is added as an entry to the shared protocol list, and both logs gather entries until
 * SaveAndFlushLog writes and clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Xades;
using RENBERA.Signing.Sign.Xades.Logs;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Xades.Settings;
using nsoftware.SecureBlackbox;
using SBBaseClasses;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// implementace podepisovaciho algoritmu pro XAdES
    /// </summary>
    internal class SignFiles_XAdES : SignFiles_Base, ISignFiles
    {
        #region private 

        /// <summary>
        /// List owned by the caller: every success or failure of SignFile is appended here rather
        /// than thrown.
        /// </summary>
        private List<FileProtokol> _fileProtokol;
        private ProfileXAdESVO _signProfile;
        private Certificate _certForSign;
        /// <summary>
        /// Built once by InitSign_FromProfile and reused for every SignFile call on this instance.
        /// </summary>
        private XAdESSettings _settings;
        private bool _isConsoleMode;
        
        #endregion


        #region public 

        /// <summary>
        /// protoze signovani si ridi uzivatel 
        /// </summary>
        public bool IsBatchMode => false;

        /// <summary>
        /// log pro xades operace
        /// </summary>
        public XAdESLog XAdES_Log { get; private set; } = new XAdESLog();

        /// <summary>
        /// log validovani certifikatu
        /// </summary>
        public CertValidationLog CertValid_Log { get; private set; } = new CertValidationLog();
        #endregion


        #region construct etc ...
        /// <summary>
        /// InitSign_FromProfile must run last, because it reads _signProfile, which is assigned
        /// just above.
        /// </summary>
        public SignFiles_XAdES(List<FileProtokol> fileProtokol, ProfileXAdESVO signProfile, Certificate certForSign, bool isConsoleMode)
        {
            _signProfile = signProfile;
            _fileProtokol = fileProtokol;
            _certForSign = certForSign;
            _isConsoleMode = isConsoleMode;
            InitSign_FromProfile();
        }

        #endregion


        private void InitSign_FromProfile()
        {
            // init
            XAdESSettings settings = SettingsManager.GetSignSettings_FromProfile(_signProfile);
            // The plain version is the default; it is changed below only when the profile asks for
            // a timestamp, e.g. IncludeTSP = true gives Ver_1_3_Tsp.
            settings.XAdESType = eXAdESType.Ver_1_3;

            // osetreni nastaveni na tsp request, pokud je povoleno
            if (settings.TSP_Settings.IncludeTSP)
            {
                settings.XAdESType = eXAdESType.Ver_1_3_Tsp;
            }

            // proxy 
            GlobalSettings.GlobalSettings gSettings = GlobalSettings.GlobalSettings.Current;
            // The proxy from the global settings is copied into the signing settings, so network
            // calls made during signing use it.
            GlobalSettings.GlobalSettings_Mapping.Map(gSettings.Get_Proxy(), settings.ProxySettings);

            _settings = settings;
        }

        /// <summary>
        /// ulozi a vymaze log pro app
        /// </summary>
        public void SaveAndFlushLog()
        {
            // Both logs are written first and cleared afterwards, so a later call does not write
            // the same entries again.
            Utils.Helper_Log.Log(CertValid_Log.GetLog());
            Utils.Helper_Log.Log_XAdESSigning(XAdES_Log.GetLog());
            CertValid_Log.Clear();
            XAdES_Log.Clear();
        }


        #region methods

        public void SignFiles(string[] files)
        {
            // This class signs per file (IsBatchMode is false), so callers use SignFile instead.
            throw new NotSupportedException();
        }

        public void SignFile(string file)
        {
            // Collects the temp files to remove in the finally block, whether signing succeeds or
            // fails.
            List<string> filesForDelete = new List<string>(3);
            try
            {
                // pokud neni vstupni soubor xml, pak nelze povolit
                if (_signProfile.SignSettings.SignKind == SignSettingsVO.eSignKind.Enveloped ||
                    _signProfile.SignSettings.SignKind == SignSettingsVO.eSignKind.Enveloping)
                {
                    // The whole file is parsed; a file that cannot be parsed or opened stops here
                    // and ends as an error entry in the catch below.
                    if (!Helper_CheckIfFileIsXml(file))
                    {
                        throw new Exception("Neplatný vstupní formát souboru pro obajulící/obalovaný xades podpis");

                    }
                }

                // Signing works on a temp copy, so the source file is not touched until signing
                // has finished.
                string newDestCopyOfSourceFile = FileHelper.CreateCopyFileToSystemTemp(file, "PDFSignerPlus");
                
                
                // On failure Sign_HandleEx has already logged the error and added the protocol
                // entry, so returning here adds no second entry.
                StepResult signResult = Sign_HandleEx(newDestCopyOfSourceFile, file);

                if (signResult.IsRun_Error)
                {
                    return;
                }

                // External (detached) mode leaves the source untouched and writes a separate
                // signature file beside it.
                if (_settings.SignKind == eSignKind.External)
                {
                    // pro detached nepotrebuji docasnou kopii ktera se prejmenova na tu ktera obsahuje puvodni name
                    // pouze xades verzi umistim do stejne slozky jako je puvodni + XadesNameExtension
                    string ext = Helper_GetExtension(_signProfile.SignSettings.XadesNameExtension, ".xades");

                    // The extension comes from the profile, with ".xades" as the default; e.g.
                    // "a.xml" becomes "a.xml.xades", or another name if that one is taken.
                    string destFileName = FileHelper.FindNotExist_FileName(file + ext);
                    File.Copy(signResult.NewDestFile, destFileName);

                    filesForDelete.Add(signResult.NewDestFile);
                    filesForDelete.Add(newDestCopyOfSourceFile);
                }
                else
                {
                    // The backup is made before the overwrite below, from the still unsigned
                    // source.
                    if (_signProfile.SignSettings.CreateBackupBeforeSign)
                    {
                        string backupFileName = FileHelper.FindNotExist_FileName(file + ".bak");
                        File.Copy(file, backupFileName);
                    }

                    // Overwrite is allowed, because the signed output replaces the source itself.
                    File.Copy(signResult.NewDestFile, file, true);
                    filesForDelete.Add(signResult.NewDestFile);
                    filesForDelete.Add(newDestCopyOfSourceFile);
                }

                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, file, "Úspěšně podepsáno", null));

            }
            catch (Exception e)
            {
                // SecureBlackbox errors are replaced by a wrapped exception built from their error
                // code before logging.
                if (e is SBBaseClasses.ESecureBlackboxError secureBlackboxError)
                {
                    e = Signing.Helpers.Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(secureBlackboxError, true);
                }

                Utils.LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{file}\" ", e);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Selhalo podepsání souboru", e));
            }
            finally
            {
                // Runs on every path, including the early return after a failed signing step.
                Helper_DeleteFiles_HandleEx(filesForDelete);
            }
        }


        /// <summary>
        /// podepise vstupni soubor se vsemi navaznostmi, pridani TSP atd... 
        /// pokud nastane chyba, zapise ji do protokolu
        /// </summary>
        /// <param name="sourceFile">copie zdrojoveho souboru v systemovem TEMPu</param>
        /// <param name="origFileName">puvodni nazev souboru</param>
        /// <returns>vysledek s nazvem finalniho podepsaneho souboru</returns>
        private StepResult Sign_HandleEx(string sourceFile, string origFileName)
        {
            LogAppEvents.Get().LogInfo($"Start signing file \"{origFileName}\"");
            try
            {
                string signedXadesFile = Sign(sourceFile, origFileName);

                return new StepResult(true, true, signedXadesFile);
            }
            catch (Exception e)
            {
                if (e is SBBaseClasses.ESecureBlackboxError secureBlackboxError)
                {
                    e = Signing.Helpers.Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(secureBlackboxError, true);
                }
                Utils.LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{origFileName}\" ", e);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhalo podepsání souboru", e));
                return new StepResult(true, false);
            }
        }

        /// <summary>
        /// vytvori XAdES podpis vstupniho souboru
        /// </summary>
        /// <param name="inFile">vstupni soubor</param>
        /// <param name="origFileName">puvodni nazev souboru</param>
        /// <returns>jmeno vystupniho souboru obsahujici XAdES podpis</returns>
        private string Sign(string inFile, string origFileName)
        {
            // The output is created beside the temp input, under a ".sig" name picked by
            // FindNotExist_FileName.
            string outFile = FileHelper.FindNotExist_FileName(inFile + ".sig");

            using (Stream sourceStream = new FileStream(inFile, FileMode.Open, FileAccess.Read))
            using (Stream destStream = new FileStream(outFile, FileMode.Create, FileAccess.ReadWrite))
            {
                XAdESSign xadesSign = new XAdESSign(_settings, XAdES_Log, CertValid_Log);
                // Only the original file name, without its folder, is passed, not the name of the
                // temp copy.
                xadesSign.Sign(sourceStream, destStream, _certForSign, Path.GetFileName(origFileName));
            }
            return outFile;
        }

        /// <summary>
        /// zjistit co je zac za soubor
        /// </summary>
        private bool Helper_CheckIfFileIsXml(string fileName)
        {
            try
            {
                using (var reader = System.Xml.XmlReader.Create(fileName))
                {
                    // Reading to the end makes the parser check the whole document, not just its
                    // first element.
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion


    }

}
