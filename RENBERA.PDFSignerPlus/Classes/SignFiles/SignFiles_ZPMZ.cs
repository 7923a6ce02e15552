/*
 * Signs a batch of files from one folder for ZPMZ: it writes the signed files Overeni.txt,
 * Overeni.txt.p7s and Overeni.txt.p7s.tsr into that folder. The batch is refused in console mode,
 * or when the files span several folders or any output already exists. If enabled, PDFs are first
 * converted to PDF/A in temp. Then a UTF-8 manifest is built from a header, a user number asked
 * for in a dialog, the date, the certificate CN and a SHA-512 hash per file. That manifest is
 * signed as detached CAdES, and the .p7s is timestamped into a .tsr. Only then are the originals
 * replaced by converted PDFs, optionally after a backup, and the three outputs copied in. The
 * batch is reported as a single protocol entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Signing.ZPMZ;
using RENBERA.PDFSignerPlus.Views.Windows.Signing.ZPMZ;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Cades;
using RENBERA.Signing.Sign.Cades.Logs;
using RENBERA.Signing.Sign.Cades.Settings;
using RENBERA.Signing.Sign.MessageTimestamper;
using RENBERA.Signing.Tools;
using RENBERA.Shared.Helpers;
using nsoftware.SecureBlackbox;
using SBBaseClasses;
using MessageTimestampSettings = RENBERA.Signing.Sign.MessageTimestamper.Settings.Settings;
using MessageTimestamper = RENBERA.Signing.Sign.MessageTimestamper.MessageTimestamper;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// implementace podepisovaciho algoritmu pro ZPMZ CAdES
    /// </summary>
    internal class SignFiles_ZPMZ : SignFiles_Base, ISignFiles
    {
        #region const 

        /// <summary>
        /// Subfolder of the temp folder used for the hash manifest, the .tsr and the converted
        /// PDFs.
        /// </summary>
        private const string CONST_TmpSubFolder = "PDFSigner+";

        #endregion

        #region private 

        private List<FileProtokol> _fileProtokol;
        private ProfileZPMZVO _signProfile;
        private Certificate _certForSign;
        private CadesSettings _settings;
        /// <summary>
        /// Settings for the separate timestamp request over the finished .p7s, kept apart from the
        /// CAdES settings.
        /// </summary>
        private MessageTimestampSettings _settingsMTsp;
        /// <summary>
        /// When true, SignFiles refuses to run, because the user number must be entered in a WPF
        /// dialog.
        /// </summary>
        private bool _isConsoleMode;

        #endregion

        #region public 

        /// <summary>
        /// protoze signovani si ridi uzivatel 
        /// </summary>
        public bool IsBatchMode => true;

        /// <summary>
        /// log pro cades operace
        /// </summary>
        public CAdESLog CAdES_Log { get; private set; } = new CAdESLog();

        /// <summary>
        /// log pro casove razitko
        /// </summary>
        public BaseLog MessageTimestamp_Log { get; private set; } = new BaseLog("TSPRequest", "General");

        /// <summary>
        /// log validovani certifikatu
        /// </summary>
        public CertValidationLog CertValid_Log { get; private set; } = new CertValidationLog();

        #endregion


        #region construct etc ...
        public SignFiles_ZPMZ(List<FileProtokol> fileProtokol, ProfileZPMZVO signProfile, Certificate certForSign, bool isConsoleMode)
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
            CadesSettings settings = SettingsManager.GetSignSettings_FromProfile(_signProfile);
            // The timestamper settings are built from the same profile but form their own object,
            // so both objects need the proxy mapping below.
            MessageTimestampSettings settingsMTSP = SettingsManager.GetSignSettingsMTsp_FromProfile(_signProfile);

            // Detached signature with signing time: the .p7s holds no copy of the manifest, which
            // is copied beside it as Overeni.txt.
            settings.CadesType = CadesType.Detached_SigningTime;

            GlobalSettings.GlobalSettings gSettings = GlobalSettings.GlobalSettings.Current;
            GlobalSettings.GlobalSettings_Mapping.Map(gSettings.Get_Proxy(), settings.ProxySettings);

            // proxy i pro tsp request
            GlobalSettings.GlobalSettings_Mapping.Map(gSettings.Get_Proxy(), settingsMTSP.ProxySettings);
            _settingsMTsp = settingsMTSP;

            _settings = settings;

            // pouze mandatory ocsp
            _settings.OcspCrlSettings.Init_MandatoryOCSPOnly();
        }

        /// <summary>
        /// ulozi a vymaze log pro app
        /// </summary>
        public void SaveAndFlushLog()
        {
            Utils.Helper_Log.Log(CertValid_Log.GetLog());
            Utils.Helper_Log.Log_ZPMZSigning(CAdES_Log.GetLog());
            Utils.Helper_Log.Log_ZPMZSigning(MessageTimestamp_Log.GetLog());
            CertValid_Log.Clear();
            CAdES_Log.Clear();
            MessageTimestamp_Log.Clear();
        }

        #region methods

        public void SignFile(string file)
        {
            // Batch mode only: the output files cover the whole selection, so single-file signing
            // is not offered.
            throw new NotSupportedException();
        }

        public void SignFiles(string[] files)
        {
            if (_isConsoleMode)
            {
                Utils.LogGlobal.Get().LogError("Nepodporované podepisování v konsolovém módu");
                // All files are joined with newlines into a single protocol entry, the same way
                // the batch is reported on every other path.
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, string.Join("\n", files), "Nepodporované podepisování v konsolovém módu", null));
                return;
            }

            try
            {
                // Errors not already turned into protocol entries inside SignFilesThrowEx, e.g.
                // from the dialog, the timestamp or the file copies, end up in the catch below.
                SignFilesThrowEx(files);
            }
            catch (Exception e)
            {
                if (e is SBBaseClasses.ESecureBlackboxError secureBlackboxError)
                {
                    e = Signing.Helpers.Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(secureBlackboxError, true);
                }
                Utils.LogGlobal.Get().LogError($"Selhalo podepsání dávky souborů \"{string.Join(",", files)}\" ", e);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, string.Join("\n", files), "Selhalo podepsání dávky souborů", e));
            }
        }

        private void SignFilesThrowEx(string[] files)
        {
            // This joined list is the file name of every protocol entry this method adds, so the
            // batch reads as one item.
            string filesWithException = string.Join("\n", files);
            // All outputs are written into this folder, so every input must sit in the same one.
            string pathForSign = Helper_GetCommonFolderPath(files);
            if (string.IsNullOrEmpty(pathForSign))
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, filesWithException, "Soubory se nenacházejí ve stejné složce", null));
                return;
            }

            // cilove soubory
           
            string overeniTxtFile = Path.Combine(pathForSign, "Overeni.txt");
            string overeniTxtP7SFile = Path.Combine(pathForSign, "Overeni.txt.p7s");
            string finalTsrFile =  Path.Combine(pathForSign, "Overeni.txt.p7s.tsr");

            // All three outputs are checked before the conversion, the user number dialog or any
            // signing, because the copies below use overwrite = false and would only fail after
            // the work was done.
            if (File.Exists(overeniTxtFile))
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, filesWithException, "Soubor \"Soubor Overeni.txt\" už existuje.", null));
                return;
            }

            if (File.Exists(overeniTxtP7SFile))
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, filesWithException, "Soubor \"Overeni.txt.p7s\" už existuje.", null));
                return;
            }

            if (File.Exists(finalTsrFile))
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, filesWithException, "Soubor \"Overeni.txt.p7s.tsr\" už existuje.", null));
                return;
            }

            // pokud je nastaveno, tak pred podpisem konvertuji soubory dle filtru
            // po podpisu jimi nahradim puvodni soubory
            var convertedPdfConversion = ConvertPdfsToPdfA(files);
            // ConvertPdfsToPdfA has already logged the converter error; this only adds the
            // protocol entry naming the file that failed.
            if (!convertedPdfConversion.Result)
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, filesWithException, $"Selhala konverze souboru\n \"{convertedPdfConversion.FileWithException}\"", null));
                return;
            }



            (string inSourceFile, string inHashFile)[] filesForHashes = Helper_GetFilesForHashes(files, convertedPdfConversion.ConvertedPdfs);

            // sestavim soubor s hashama pro vsechny soubory
            string srcHashFile = CreateFileHashes(filesForHashes);

            byte[] bResponseFullTsa = null;
            string srcOverenyP7s = string.Empty;


            // podepisu soubor s hashama
            StepResult resultCAdES = Sign_AsNewCades_HandleEx(srcHashFile, ref bResponseFullTsa, filesWithException);
            if (resultCAdES.IsRun_Error)
            {
                return;
            }
            srcOverenyP7s = resultCAdES.NewDestFile;

            // The timestamp covers the whole .p7s file, not the manifest; an exception here
            // reaches the catch in SignFiles.
            string srcFinalTsrFile = CreateTSRFile(srcOverenyP7s);

            // pred nahrazenim puvodnich souboru konvertovanymi je pripadne zazalohuji
            if (_signProfile.SignSettings.EnablePdfToPdfa_BackupBeforeConversion)
            {
                // The backup must come before the overwrite below, which replaces each original
                // PDF with its PDF/A version.
                BackupAll_ConvertedFiles(convertedPdfConversion.ConvertedPdfs);
            }

            foreach ((string origFile, string convertedFile) in convertedPdfConversion.ConvertedPdfs)
            {
                File.Copy(convertedFile, origFile, true);
            }

            // pokud sem dojdu, tak se vse podepsalo
            File.Copy(srcHashFile, overeniTxtFile, false);
            File.Copy(srcOverenyP7s, overeniTxtP7SFile, false);
            File.Copy(srcFinalTsrFile, finalTsrFile, false);

            // kdyz mam vse hotovo, docasne soubory uz nepotrebuju, smazu je
            foreach ((string _, string convertedFile) in convertedPdfConversion.ConvertedPdfs)
            {
                // The temp files are deleted only once all copies have succeeded.
                FileHelper.DeleteFile_NoExeption(convertedFile);
            }
            FileHelper.DeleteFile_NoExeption(srcHashFile);
            FileHelper.DeleteFile_NoExeption(srcOverenyP7s);
            FileHelper.DeleteFile_NoExeption(srcFinalTsrFile);

            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, filesWithException, "Úspěšně podepsáno", null));
        }

        /// <summary>
        /// vytvori pole souboru a konvertovanou obdobu pro sepoast souboru
        /// </summary>
        private (string inSourceFile, string inHashFile)[] Helper_GetFilesForHashes(string[] files, List<(string, string)> convertedPdfs)
        {
            // Lookup of the original paths that were converted, ignoring case, so that those files
            // are not hashed in their unconverted form.
            HashSet<string> convertedLookup = convertedPdfs.Select(x => x.Item1).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Unconverted files come first, in input order, each listed under its own file name;
            // e.g. "C:\d\a.txt" gives ("a.txt", "C:\d\a.txt").
            var result = files
                            .Where(x => !convertedLookup.Contains(x))
                            .Select(x => (Path.GetFileName(x), x))
                            .ToList();

            // Converted PDFs follow, named after the original but pointing at the temp output;
            // e.g. ("x.pdf", "...\PDFSigner+\tmpFileConvert.pdf").
            result.AddRange(convertedPdfs.Select(x => (Path.GetFileName(x.Item1), x.Item2)));

            return result.ToArray();
        }

        /// <summary>
        /// zazalohuje puvodni soubory pred tim, nez se nahradi konvertovanymi
        /// </summary>
        private void BackupAll_ConvertedFiles(List<(string, string)> convertedPdfs)
        {
            foreach ((string origFile, string convertedFile) in convertedPdfs)
            {
                // e.g. "C:\d\x.pdf" becomes "C:\d\x.bak.pdf", moved to a free name if that one
                // exists, so an older backup is not overwritten.
                string destBackupFile = Path.Combine(Path.GetDirectoryName(origFile), Path.GetFileNameWithoutExtension(origFile) + ".bak.pdf");
                destBackupFile = FileHelper.FindNotExist_FileName(destBackupFile);

                File.Copy(origFile, destBackupFile, false);
            }
        }

        /// <summary>
        /// podepise vstupni soubor se vsemi navaznostmi, pridani TSP atd... 
        /// pokud nastane chyba, zapise ji do protokolu
        /// </summary>
        private StepResult Sign_AsNewCades_HandleEx(string origFileName, ref byte[] timestampResponse, string textFilesForLog)
        {
            // Here origFileName is the temp manifest path; the protocol entry below uses
            // textFilesForLog instead, so the user sees the batch files.
            LogAppEvents.Get().LogInfo($"Start signing file \"{origFileName}\"");
            try
            {
                // timestampResponse is passed through by ref, so the caller receives the response
                // taken from the signer.
                string newCadesFile = Sign_AsNewCades(origFileName, ref timestampResponse);

                LogAppEvents.Get().LogInfo($"End signing file \"{origFileName}\"");
                return new StepResult(true, true, newCadesFile);
            }
            catch (Exception e)
            {
                if (e is SBBaseClasses.ESecureBlackboxError secureBlackboxError)
                {
                    e = Signing.Helpers.Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(secureBlackboxError, true);
                }
                Utils.LogGlobal.Get().LogError($"Selhalo podepsání souboru \"{origFileName}\" ", e);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, textFilesForLog, "Selhalo podepsání souboru", e));
                return new StepResult(true, false);
            }
        }

        /// <summary>
        /// prida do cades podpisu validacni data,
        /// pokud nastane chyba, zapise ji do protokolu
        /// </summary>
        [Obsolete("varianta se nepouziva protoze koncovy klient neumel validovat takto pridane validacni data")]
        private StepResult Sign_AddValidationData_HandleEx(string origFile, string cadesFile, string origFileName)
        {
            // Same pattern as Sign_AsNewCades_HandleEx: errors become a log line and a protocol
            // entry, and the result marks the step as failed.
            LogAppEvents.Get().LogInfo($"Start adding validation data \"{origFileName}\"");
            try
            {
                string destCadesWithValidationFile = Sign_AddValidationData(origFile, cadesFile);

                LogAppEvents.Get().LogInfo($"End adding validation data file \"{origFileName}\"");
                return new StepResult(true, true, destCadesWithValidationFile);
            }
            catch (Exception e)
            {
                if (e is SBBaseClasses.ESecureBlackboxError secureBlackboxError)
                {
                    e = Signing.Helpers.Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(secureBlackboxError, true);
                }
                Utils.LogGlobal.Get().LogError($"Selhalo přidání ověřovacích dat souboru \"{cadesFile}\" ", e);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhalo přidání ověřovacích dat do souboru", e));
                return new StepResult(true, false);
            }
        }

        [Obsolete("varianta se nepouziva protoze koncovy klient neumel validovat takto pridane validacni data")]
        private string Sign_AddValidationData(string origFile, string cadesFile)
        {
            // The output is a new file beside the CAdES file, and the input signature stays
            // unchanged.
            string outFile = FileHelper.FindNotExist_FileName(cadesFile + ".withValidationData");

            using (Stream sourceStream = new FileStream(cadesFile, FileMode.Open, FileAccess.Read))
            using (Stream detachedStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))
            using (Stream destStream = new FileStream(outFile, FileMode.Create, FileAccess.ReadWrite))
            {
                CadesSign cadesSign = new CadesSign(_settings, CAdES_Log, CertValid_Log);
                // The original file is opened as the detached content, because a detached
                // signature does not carry the signed data.
                cadesSign.AddRevocationData(sourceStream, detachedStream, destStream, true);
            }

            return outFile;
        }

        /// <summary>
        /// vytvori detached cades podpis vstupniho souboru
        /// </summary>
        /// <param name="origFile">podepisovany soubor</param>
        /// <param name="timestampResponse">odpoved casoveho razitka z podpisu</param>
        /// <returns>jmeno souboru s cades podpisem</returns>
        private string Sign_AsNewCades(string origFile, ref byte[] timestampResponse)
        {
            // An empty subfolder name is passed here, unlike the CONST_TmpSubFolder used by the
            // other temp files.
            string outFile = Path.Combine(FileHelper.GetTempFolder(""), "tmpNewCades.cades");
            outFile = FileHelper.FindNotExist_FileName(outFile);

            using (Stream detachedStream = new FileStream(origFile, FileMode.Open, FileAccess.Read))
            using (Stream destStream = new FileStream(outFile, FileMode.CreateNew, FileAccess.ReadWrite))
            {
                CadesSign cadesSign = new CadesSign(_settings, CAdES_Log, CertValid_Log);
                cadesSign.Sign(detachedStream, destStream, _certForSign, true, true);
                // The response is read after Sign has returned, while the signer is still in
                // scope.
                timestampResponse = cadesSign.LastTSPResponse;
            }

            return outFile;
        }

        /// <summary>
        /// vytvori casove razitko (.tsr) k podepsanemu p7s souboru
        /// </summary>
        private string CreateTSRFile(string sourceP7s)
        {
            // The temp name only has to be unique; the final name Overeni.txt.p7s.tsr is given by
            // the copy in SignFilesThrowEx.
            string outFile = Path.Combine(FileHelper.GetTempFolder(CONST_TmpSubFolder), "tmphashFile.txt.cades.tsr");
            outFile = FileHelper.FindNotExist_FileName(outFile);

            using (var fsSrc = new FileStream(sourceP7s, FileMode.Open))
            using (var fsDest = new FileStream(outFile, FileMode.CreateNew, FileAccess.Write))
            {
                MessageTimestamper tspTool = new MessageTimestamper(_settingsMTsp, MessageTimestamp_Log);

                // The timestamper hashes the .p7s bytes itself, and the request below sends only
                // that hash.
                byte[] hash = tspTool.ComputeInputHash(fsSrc);

                tspTool.Timestamp(hash, fsDest);
            }

            return outFile;
        }

        /// <summary>
        /// vytvori soubor s hashama v kodovani UTF-8 bez BOM
        /// </summary>
        /// <param name="files">soubory pro skladani hashu</param>
        /// <returns>celkovy soubor s hashama</returns>
        private string CreateFileHashes((string inSourceFile, string inHashFile)[] files)
        {
            string outFile = Path.Combine(FileHelper.GetTempFolder(CONST_TmpSubFolder), "tmphashFile.txt");
            outFile = FileHelper.FindNotExist_FileName(outFile);

            // UTF-8 without BOM, so the first bytes of the file are the header text and the hashes
            // cover no hidden prefix.
            UTF8Encoding utf8WithoutBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

            using (TextWriter textW = new StreamWriter(outFile, false, utf8WithoutBom))
            {
                string hlavicka = "Náležitostmi a přesností odpovídá právním předpisům.";

                textW.WriteLine(hlavicka);
                // Shows a modal dialog; if the user makes no choice it throws, which aborts the
                // batch before anything is signed.
                string userId = GetUserId();
                textW.WriteLine(userId ?? "");

                // certifikat nemusi obsahovat CN
                var siInfo = CertIssuerSubjectDecoder.Decode(_certForSign.SubjectRDN).ToList();
                var cnKeywordItems = siInfo.Where(x => x.Item1 == "CN").ToArray();
                string certUserName = "[Neexistuje]";
                if (cnKeywordItems.Length > 0)
                {
                    certUserName = string.Join(" ", cnKeywordItems.Select(x => x.Item2));
                }


                // Date only, in the Czech short format, with no time part.
                textW.WriteLine(DateTime.Now.ToString("d", new System.Globalization.CultureInfo("cs-CZ")));
                textW.WriteLine(certUserName);
                // Separator between the header block and the hash lines.
                textW.WriteLine("----");

                using (SHA512Managed mng = new SHA512Managed())
                {
                    foreach ((string fileName, string file) in files)
                    {
                        using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            // SHA-512 gives 64 bytes, so each line is "name;" followed by 128 hex
                            // digits, e.g. "x.pdf;3a9f…".
                            string hexHash = RENBERA.Shared.Helpers.Other.ToHex(mng.ComputeHash(fs), string.Empty);
                            textW.WriteLine(fileName + ";" + hexHash);
                        }
                    }
                }
            }

            return outFile;
        }

        private string GetUserId()
        {
            string result = string.Empty;
            // Dispatcher.Invoke runs the dialog on the UI thread and waits for it, so it also
            // works when the batch runs on another thread; the exception thrown inside reaches the
            // caller.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ChooseUserNumberWindow_ViewModel vm = new ChooseUserNumberWindow_ViewModel();
                ChooseUserNumberWindow cw = new ChooseUserNumberWindow(vm) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
                cw.ShowDialog();
                if (!vm.PublicAPI_WasChoosed)
                {
                    throw new Exception("Nezadáno uživatelské číslo");
                }
                result = vm.PublicAPI_GetUserNumber();
            });
            return result;
        }

        private (bool Result, List<(string, string)>ConvertedPdfs, string FileWithException) ConvertPdfsToPdfA(string[] files)
        {
            if (!_signProfile.SignSettings.EnableConversionPdfToPdfa_BeforeSign)
            {
                // With conversion disabled, the result is success with an empty list, so later
                // steps hash and keep the original files.
                return (true, new List<(string s, string d)>(), string.Empty);
            }

            ConvertorPDFToPdfA.eDocumentType pdfaType = ConvertorPDFToPdfA.DocumentTypeFromProfileZPMZMapper.MapByKey(_signProfile.SignSettings.ConversionPdfToPdfaType);

            List<(string, string)> convertedPdfs = new List<(string, string)>();

            // v poli files mam vsechny soubory, které se budou `podepisovat`
            // projdu je a u těch, které lze konvertovat (je to pdf) je zkonvertuji
            ConvertorPDFToPdfA convertorPdfToPdfA = new ConvertorPDFToPdfA();
            foreach (var file in files)
            {
                // kontroluju podle extension
                string ext = Path.GetExtension(file);
                // Only the extension decides, ignoring case; e.g. "A.PDF" is converted and
                // "a.pdfx" is not.
                if (string.Compare(ext, ".pdf", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                // Every conversion gets its own free temp name, so several PDFs in one batch do
                // not overwrite each other.
                string destFileName = Path.Combine(FileHelper.GetTempFolder(CONST_TmpSubFolder), Path.GetFileName("tmpFileConvert.pdf"));
                destFileName = FileHelper.FindNotExist_FileName(destFileName);

                try
                {
                    convertorPdfToPdfA.Convert(file, destFileName, pdfaType);
                }
                catch (Exception e)
                {
                    LogGlobal log = LogGlobal.Get();
                    log.LogError(e);
                    Helper_Log.Log_pdf2pdf(log, convertorPdfToPdfA, file);
                    // The first failing file stops the whole conversion, and its path is returned
                    // for the protocol message.
                    return(false, new List<(string s, string d)>(), file);
                }
                finally
                {
                    // The converter's error and log files are removed after every file, whether
                    // its conversion succeeded or failed.
                    FileHelper.DeleteFile_NoExeption(convertorPdfToPdfA.GetErrorFileName());
                    FileHelper.DeleteFile_NoExeption(convertorPdfToPdfA.GetLogFileName());

                }

                convertedPdfs.Add((file, destFileName));
            }

            return (true, convertedPdfs, string.Empty);
        }

        /// <summary>
        /// vraci cestu ke slozce pod vsichni soubory budou podepisovany
        /// </summary>
        /// <returns>spolecna slozka, nebo prazdny retezec pokud soubory nejsou ve stejne slozce</returns>
        private string Helper_GetCommonFolderPath(string[] files)
        {
            string lastPath = string.Empty;
            // The folders are compared ignoring case; e.g. "C:\D\a.pdf" and "c:\d\b.txt" give
            // "C:\D", while "C:\a\x" and "C:\b\y" give an empty string.
            for (int i = 0; i < files.Length; i++)
            {
                var path = Path.GetDirectoryName(files[i]);
                // A file whose folder is empty leaves lastPath empty, so the next file's folder
                // becomes the reference; an empty array returns an empty string.
                if (string.IsNullOrEmpty(lastPath))
                {
                    lastPath = path;
                }
                else if (string.Compare(lastPath, path, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return string.Empty;
                }
            }

            return lastPath;
        }

        #endregion

    }

}
