/*
 * Signs documents one at a time as PAdES PDFs and records every handled outcome in a
 * caller-supplied protocol list. SignFile copies the input into the system temp folder and
 * converts a Doc file to PDF, or, when no Doc conversion ran, optionally converts the PDF to
 * PDF/A. It then signs the working copy, optionally adds revocation data, and copies the result to
 * the destination. Intermediate files are collected in a list that is deleted in a finally block.
 * Every PDFSign created here writes into the shared PDF_Log and CertValid_Log until
 * SaveAndFlushLog is called.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using RENBERA.Signing.PDF.Tools.Signature;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Signing.PAdES;
using RENBERA.PDFSignerPlus.Utils;
using SBBaseClasses;
using SBX509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using GemBox.Document;
using RENBERA.Signing.PDF.WidgetSignature;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES;
using RENBERA.PDFSignerPlus.Views.Windows.Signing.PAdES;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Signing.Classes.Primitives;
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Tools;
using static RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES.SignaturePositionCanvasControl_ViewModel;
using static RENBERA.Signing.PDF.Settings.SignLook;
using static RENBERA.Signing.PDF.Settings.SignLook_Page;
using SignLook_Position = RENBERA.Signing.PDF.Settings.SignLook_Position;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// Works on single files only: IsBatchMode is false and SignFiles throws, so callers must call
    /// SignFile once per file.
    /// </summary>
    class SignFiles_PAdES : SignFiles_Base, ISignFiles
    {
        /// <summary>
        /// List owned by the caller; each step appends an Error, Cancel or Successs entry per file
        /// instead of throwing.
        /// </summary>
        List<FileProtokol> _fileProtokol;

        ProfilePAdESVO _signProfile;
        SignSettings _settings;
        /// <summary>
        /// Target PDF type used when ConvertDocument turns a Doc file into PDF, taken from the
        /// profile's ConversionPdfType.
        /// </summary>
        PdfConformanceLevel _pdfDocumentType;
        bool _isConsoleMode;
        /// <summary>
        /// Used for every signature and for sizing the signature text in the position dialog.
        /// </summary>
        TElX509Certificate _certForSign;
        /// <summary>
        /// Built once in the constructor from _settings and reused for every file that does not
        /// need the position dialog.
        /// </summary>
        PDFSign _pdfSign;

        public bool IsBatchMode { get { return false; } }
        /// <summary>
        /// Shared by every PDFSign made in Helper_Get_Create_PdfSign, including the one-off
        /// instances built per file after the dialog.
        /// </summary>
        public PDFLog PDF_Log { get; private set; } = new PDFLog();
        public CertValidationLog CertValid_Log { get; private set; } = new CertValidationLog();

        /// <summary>
        /// Swaps top and bottom but keeps the left/right side, e.g. a position the dialog measures
        /// from LeftTop is stored relative to LeftBottom.
        /// </summary>
        public static TypeMapper<RelativeCorner, SignLook_Position.RelativeCorner> RelativeCornerMap = new TypeMapper<RelativeCorner, SignLook_Position.RelativeCorner>();
        /// <summary>
        /// Maps each view-model image position to the calculator enum value of the same name, used
        /// when computing the automatic signature size.
        /// </summary>
        public static TypeMapper<eImagePosition, SignatureSizeCalculator.eImagePosition> _eImagePositionMap = new TypeMapper<eImagePosition, SignatureSizeCalculator.eImagePosition>();
        
        /// <summary>
        /// Fills both static maps once, before any instance looks up a corner or an image position.
        /// </summary>
        static SignFiles_PAdES()
        {
            Init_RelativeCornerMap();
            Init_ImagePosition();
        }

        static void Init_RelativeCornerMap()
        {
            RelativeCornerMap.Add(RelativeCorner.LeftTop, SignLook_Position.RelativeCorner.LeftBottom);
            RelativeCornerMap.Add(RelativeCorner.RightBottom, SignLook_Position.RelativeCorner.RightTop);
            RelativeCornerMap.Add(RelativeCorner.LeftBottom, SignLook_Position.RelativeCorner.LeftTop);
            RelativeCornerMap.Add(RelativeCorner.RightTop, SignLook_Position.RelativeCorner.RightBottom);
        }

        static void Init_ImagePosition()
        {
            _eImagePositionMap.Add(eImagePosition.BackgroundOver, SignatureSizeCalculator.eImagePosition.BackgroundOver);
            _eImagePositionMap.Add(eImagePosition.BackgroundUnder, SignatureSizeCalculator.eImagePosition.BackgroundUnder);
            _eImagePositionMap.Add(eImagePosition.OnLeft, SignatureSizeCalculator.eImagePosition.OnLeft);
            _eImagePositionMap.Add(eImagePosition.OnRight, SignatureSizeCalculator.eImagePosition.OnRight);
            _eImagePositionMap.Add(eImagePosition.Both, SignatureSizeCalculator.eImagePosition.Both);
            _eImagePositionMap.Add(eImagePosition.WholeSignature, SignatureSizeCalculator.eImagePosition.WholeSignature);
            _eImagePositionMap.Add(eImagePosition.None, SignatureSizeCalculator.eImagePosition.None);
            _eImagePositionMap.Add(eImagePosition.Top, SignatureSizeCalculator.eImagePosition.Top);
            _eImagePositionMap.Add(eImagePosition.Down, SignatureSizeCalculator.eImagePosition.Down);
        }


        /// <summary>
        /// Order matters: InitSign_FromProfile must fill _settings before the shared PDFSign is
        /// created from it.
        /// </summary>
        public SignFiles_PAdES(List<FileProtokol> fileProtokol, ProfilePAdESVO signProfile, TElX509Certificate certForSign, bool isConsoleMode)
        {
            this._fileProtokol = fileProtokol;
            this._signProfile = signProfile;
            this._certForSign = certForSign;
            this._isConsoleMode = isConsoleMode;

            InitSign_FromProfile(certForSign);
            _pdfSign = Helper_Get_Create_PdfSign(_settings);
        }

        /// <summary>
        /// Builds _settings from the profile. With a certificate, the RSA signature version is
        /// either forced to PKCS_PSS15 or detected as the highest one the certificate supports for
        /// the chosen hash. With a null certificate, the converted profile value is kept.
        /// </summary>
        void InitSign_FromProfile(TElX509Certificate certForSign)
        {
            var tmpSignSettings = _signProfile.GetConversionToSignSettings()
                                              .GetSignSettings_FromProfile();
            if (certForSign != null)
            {
                if (_signProfile.SignSettings.ForcePKCS_PSS15)
                    tmpSignSettings.SignatureVersion = SignSettings.RSASignatureVersion.PKCS_PSS15;
                else
                {
                    // Translates the hash algorithm setting into the integer code that the version
                    // detector takes.
                    int _hashAlgoritm = PDFSign._HashAlgorithmMap[tmpSignSettings.HashAlgorithm];
                    var calculatedVersion = Detector_HighestSignatureVersion.Detect(certForSign, _hashAlgoritm);
                    tmpSignSettings.SignatureVersion = PDFSign.Map_RSASignatureVersion[calculatedVersion];
                }
            }
            // Proxy settings always come from the current global settings, overriding whatever the
            // profile conversion set.
            GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), tmpSignSettings.ProxySettings);

            _settings = tmpSignSettings;
            _pdfDocumentType = ProfileMapping.ConversionPdfTypeMap[_signProfile.SignSettings.ConversionPdfType];
        }

        /// <summary>
        /// Writes both accumulated logs and then clears them, so a later flush does not repeat the
        /// same entries.
        /// </summary>
        public void SaveAndFlushLog()
        {
            Helper_Log.Log(CertValid_Log.GetLog());
            Helper_Log.Log_PDFSigning(PDF_Log.GetLog());
            CertValid_Log.Clear();
            PDF_Log.Clear();
        }

        public void SignFiles(string[] files)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Turns every exception from SignFileIntern into a protocol entry, so one bad file does
        /// not stop the caller's loop. The IOException message assumes the PDF is held open by
        /// another program.
        /// </summary>
        public void SignFile(string file)
        {
            List<string> filesForRemove = new List<string>();
            try
            {
                SignFileIntern(file, filesForRemove);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogGlobal.Get().LogError("Přístup k souboru odmítnut \"" + file + "\" ", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Nemáte přístup k PDF dokumentu", ex));
            }
            catch (IOException ex)
            {
                LogGlobal.Get().LogError("Soubor nelze otevřít \"" + file + "\" ", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "PDF dokument je otevřený", ex));
            }
            catch (Exception ex)
            {
                // A SecureBlackbox error is replaced by its wrapped message for its error code, so
                // the log and protocol show the readable cause.
                if (ex is ESecureBlackboxError ex_SB)
                    ex = ex_SB.GetWrappedErrorMessageByErrorCode(UnwrapCode: true);

                LogGlobal.Get().LogError("Selhalo podepsání souboru \"" + file + "\" ", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Selhalo podepsání souboru", ex));
            }
            finally
            {
                // Runs even after a failure, deleting whatever intermediate files the steps have
                // queued so far.
                SignFiles_Base.Helper_DeleteFiles_HandleEx(filesForRemove);
            }
        }


        /// <summary>
        /// Pipeline: type check, temp copy, Doc→PDF or PDF→PDF/A, sign, validation data, final
        /// copy. Each step records its own failure in the protocol, so here an error only means
        /// return.
        /// </summary>
        void SignFileIntern(string file, List<string> filesForRemove)
        {
            // Accepts PDF, and Doc only when Doc-to-PDF conversion is enabled in _settings;
            // anything else is logged as not a PDF.
            if (!CheckValidExtension(file))
            {
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, file, "Dokument není ve formátu PDF.", null));
                return;
            }


            // All later steps modify this temp copy, so the original file stays untouched until
            // the final copy.
            string newTempFileName = FileHelper.CreateCopyFileToSystemTemp(file, "PDFSignerPlus");

            StepResult convertResult;

            convertResult = ConvertDocument(newTempFileName, file);
            if (convertResult.IsRun_Error)
                return;

            // When conversion produced a new file, the previous temp file is queued for deletion
            // and processing continues on the new one.
            newTempFileName = GetNewFileForProcess(newTempFileName, convertResult, filesForRemove);
            // PDF/A conversion is tried only when ConvertDocument did not run, i.e. for inputs
            // already detected as PDF. A converted Doc file keeps the type chosen by
            // _pdfDocumentType.
            if (convertResult.WasRun == false)
            {
                convertResult = ConvertPDF2PDFA(newTempFileName, file);
                if (convertResult.IsRun_Error)
                    return;

                newTempFileName = GetNewFileForProcess(newTempFileName, convertResult, filesForRemove);
            }

            // Signing works on the same path and returns no new file, so newTempFileName still
            // names the working copy afterwards.
            StepResult signResult = SignFilePDF(this._certForSign, this._pdfSign, newTempFileName, file);
            // A cancel comes only from closing the position dialog manually; it is recorded with
            // Cancel state rather than Error.
            if (signResult.Cancel)
            {
                string errorMessage = "Zrušeno podepsání souboru \"" + file + "\".";
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Cancel, file, errorMessage, null));
                return;
            }
            else if (signResult.IsRun_Error)
                return;

            StepResult statusDataResult = FilePDF_AddValidationData(_pdfSign, newTempFileName, file);
            if (statusDataResult.IsRun_Error)
                return;


            // For a PDF this may create a backup and returns the original path, which the next
            // line overwrites.
            string destFileName = CreateDestFileName(file, _pdfSign);
            File.Copy(newTempFileName, destFileName, true);
            // The working copy is queued for deletion only after the successful copy to the
            // destination.
            filesForRemove.Add(newTempFileName);
            _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Successs, file, "Úspěšně podepsáno", null));
        }

        /// <summary>
        /// Example: a step that ran successfully and produced "x.docx.pdf" queues the old temp file
        /// and returns "x.docx.pdf". A skipped or failed step returns oldFile unchanged.
        /// </summary>
        string GetNewFileForProcess(string oldFile, StepResult stepResult, List<string> filesForClean)
        {
            if (stepResult.IsRun_Success && stepResult.HasNewFile)
            {
                filesForClean.Add(oldFile);
                return stepResult.NewDestFile;
            }
            else
                return oldFile;
        }

        /// <summary>
        /// Returns (false,false) when disabled, i.e. not run, (true,false) after a failure already
        /// recorded in the protocol, and (true,true,newFile) on success.
        /// </summary>
        StepResult ConvertPDF2PDFA(string inputFile, string origFileName)
        {
            FileHelper.CheckIsFullPath(inputFile);
            FileHelper.CheckIsFullPath(origFileName);

            // Kontrola jestli nenĺ zapnut0 signování do PDFA.
            if (!_signProfile.SignSettings.EnableConversionPdfToPdf_BeforeSign)
                return new StepResult(false, false);

            try
            {

                // Output goes next to the input under a name not yet in use, derived by appending
                // ".pdf".
                string newFileName = FileHelper.FindNotExist_FileName(inputFile + ".pdf");
                RENBERA.PDFSignerPlus.Classes.Tools.ConvertorPDFToPdfA convertor = new Classes.Tools.ConvertorPDFToPdfA();

                //smažu starý LOG
                FileHelper.DeleteFile_NoExeption(convertor.GetLogFileNameBy(newFileName));
                try
                {
                    // Looks up the profile's PDF/A variant in the converter's mapping before
                    // converting.
                    ConvertorPDFToPdfA.eDocumentType pdfAType = ConvertorPDFToPdfA.DocumentTypeFromProfilePAdESMapper[_signProfile.SignSettings.ConversionPdfToPdfType];
                    convertor.Convert(inputFile, newFileName, pdfAType);
                }
                catch (Exception ex)
                {
                    // Writes the converter's log to the global log before rethrowing; the outer
                    // catch then records the failure.
                    Helper_Log.Log_pdf2pdf(LogGlobal.Get(), convertor, origFileName);
                    throw;
                }

                // Smażu už LOG když je konverze ok.
                FileHelper.DeleteFile_NoExeption(convertor.GetLogFileName());
                // The error file is removed as well, so a successful conversion leaves no
                // converter files behind.
                FileHelper.DeleteFile_NoExeption(convertor.GetErrorFileName());

                return new StepResult(true, true, newFileName);
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError("Slehala konverze pdf \"" + inputFile + "\" na pdfa" , ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhala konverze souboru pdf na PDFa", ex));
                return new StepResult(true, false);
            }
        }

        /// <summary>
        /// Returns CancelRun when the user closes the position dialog, (true,false) after a
        /// recorded failure, and (true,true) on success.
        /// </summary>
        StepResult SignFilePDF(TElX509Certificate certForSign, PDFSign pdfSign, string file, string origFileName)
        {
            FileHelper.CheckIsFullPath(file);
            FileHelper.CheckIsFullPath(origFileName);

            LogAppEvents.Get().LogInfo("Start signing file \"" + origFileName + "\"");
            try
            {
                // Console mode never shows the dialog and always signs with the shared PDFSign,
                // even if the profile lacks a page choice.
                if(!_isConsoleMode && Helper_IsSignningForDumb())
                {
                    // Null means the dialog was closed manually, which becomes a cancel rather
                    // than an error.
                    SignSettings settings_SignForDump = Create_PdfSignSettingsForDumb(file, certForSign);
                    if(settings_SignForDump== null)
                        return StepResult.CancelRun(false);

                    // A one-off PDFSign is built because the chosen page and position apply only
                    // to this file; it still writes into the shared logs.
                    Helper_Get_Create_PdfSign(settings_SignForDump).Sign(file, certForSign, true);
                }
                else
                    pdfSign.Sign(file, certForSign, true);
            }
            catch (Exception ex)
            {
                ESecureBlackboxError ex_SB = ex as ESecureBlackboxError;
                if (ex_SB != null)
                    ex = ex_SB.GetWrappedErrorMessageByErrorCode(UnwrapCode: true);

                // Timestamp-server errors and socket failures are reported as a timestamp settings
                // problem instead of a generic signing failure.
                if (Helper_SBExceptionCodes.IsTSPError(ex_SB) || ex is SocketException)
                {
                    LogGlobal.Get().LogError("Chyba během vkládání časového razítka ", ex);
                    _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Zkontrolujte nastavení časového razítka", ex));
                    return new StepResult(true, false);
                }

                LogGlobal.Get().LogError("Selhalo podepsání souboru \"" + file + "\" ", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhalo podepsání souboru", ex));
                return new StepResult(true, false);
            }
            LogAppEvents.Get().LogInfo("End signing file \"" + origFileName + "\"");

            return new StepResult(true, true);
        }

        /// <summary>
        /// Runs only when the profile both includes a timestamp and asks for validation data;
        /// otherwise it reports a skipped step.
        /// </summary>
        StepResult FilePDF_AddValidationData(PDFSign pdfSign, string file, string origFileName)
        {
            FileHelper.CheckIsFullPath(file);
            FileHelper.CheckIsFullPath(origFileName);

            if (!_signProfile.SignSettings.TSP_Settings.IncludeTSP || !_signProfile.SignSettings.TSP_Settings.AddValidationData)
                return new StepResult(false, false);

            LogAppEvents.Get().LogInfo("Start adding validation data \"" + origFileName + "\"");
            try
            {
                // Adds revocation data to the already signed working copy in place.
                pdfSign.AddRevocationData(file, true, true);
            }
            catch (Exception ex)
            {
                ESecureBlackboxError ex_SB = ex as ESecureBlackboxError;
                if (ex_SB != null)
                    ex = ex_SB.GetWrappedErrorMessageByErrorCode(UnwrapCode: true);

                // Checks run in order: timestamp or socket first, then OCSP, then CRL, then a
                // generic message, each returning a failed run.
                if (Helper_SBExceptionCodes.IsTSPError(ex_SB) || ex is SocketException)
                {
                    LogGlobal.Get().LogError("Chyba během vkládání časového razítka ", ex);
                    _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Zkontrolujte nastavení časového razítka", ex));
                    return new StepResult(true, false);
                }
                if (Helper_SBExceptionCodes.IsOCSPError(ex_SB))
                {
                    LogGlobal.Get().LogError("Chyba během vkládání OCSP ", ex);
                    _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Chyba během vkládání OCSP", ex));
                    return new StepResult(true, false);
                }
                if (Helper_SBExceptionCodes.IsCRLError(ex_SB))
                {
                    LogGlobal.Get().LogError("Chyba během vkládání CRL ", ex);
                    _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Chyba během vkládání CRL", ex));
                    return new StepResult(true, false);
                }

                LogGlobal.Get().LogError("Selhalo přidání ověřovacích dat do souboru \"" + file + "\" ", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhalo přidání ověřovacích dat do souboru", ex));
                return new StepResult(true, false);
            }
            LogAppEvents.Get().LogInfo("End adding validation data file \"" + origFileName + "\"");

            return new StepResult(true, true);
        }

        /// <summary>
        /// A Doc file passes only with conversion enabled, while ConvertDocument itself checks only
        /// the type. This check is therefore what rejects Doc files when conversion is off.
        /// </summary>
        private bool CheckValidExtension(string file)
        {
            var fileType = FileTypeDetector.Default.Get_FileType(file);
            return ((fileType == FileTypeDetector.FileType.Doc) && _settings.EnableConversionDocToPdf_BeforeSign) ||
                    (fileType == FileTypeDetector.FileType.PDF);
        }

        /// <summary>
        /// Converts only files detected as Doc; anything else is reported as not run, so
        /// SignFileIntern goes on to the PDF/A step.
        /// </summary>
        StepResult ConvertDocument(string inputFile, string origFileName)
        {
            FileHelper.CheckIsFullPath(inputFile);
            FileHelper.CheckIsFullPath(origFileName);

            //Document
            bool isFileTypeDoc = (FileTypeDetector.Default.Get_FileType(inputFile) == FileTypeDetector.FileType.Doc);
            if (!isFileTypeDoc)
                return new StepResult(false, false);

            try
            {
                // The PDF is written beside the temp input under a free name derived by appending
                // ".pdf".
                string newFileName = FileHelper.FindNotExist_FileName(inputFile + ".pdf");

                ConvertDocToPdf.Default.Convert(inputFile, newFileName, this._pdfDocumentType);

                return new StepResult(true, true, newFileName);
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError("Slehala konverze \"" + inputFile + "\" na pdf", ex);
                _fileProtokol.Add(new FileProtokol(FileProtokol.eState.Error, origFileName, "Selhala konverze souboru na PDF", ex));
                return new StepResult(true, false);
            }
        }

        /// <summary>
        /// Example: "C:\a\report.docx" becomes "C:\a\report.pdf". If that exists, a free name
        /// derived from "C:\a\report.docx.pdf" is used. A PDF original is returned as is and will
        /// be overwritten.
        /// </summary>
        string CreateDestFileName(string originalFilename, PDFSign pdfSign)
        {
            bool isFileTypePdf = (FileTypeDetector.Default.Get_FileType(originalFilename) == FileTypeDetector.FileType.PDF);
            if (!isFileTypePdf)
            {
                string newFileName = Path.Combine(Path.GetDirectoryName(originalFilename),
                                                  Path.GetFileNameWithoutExtension(originalFilename) + ".pdf");

                //je-li už nějaký soubor stejne pojmenován PDF pak se vytvořá _OriginalFileInfo.Name.pdf
                if (File.Exists(newFileName))
                {
                    newFileName = originalFilename + ".pdf";
                    newFileName = FileHelper.FindNotExist_FileName(newFileName);
                }

                return newFileName;
            }
            else
            {
                // The optional backup is made before the caller overwrites the original PDF.
                if (_signProfile.SignSettings.CreateBackupBeforeSign)
                    pdfSign.CreatePdfBackup(originalFilename);

                return originalFilename;
            }
        }

        /// <summary>
        /// Shows the position dialog synchronously on the UI thread through the dispatcher, since
        /// signing may run on another thread. Returns null if the user closed the dialog manually.
        /// </summary>
        SignSettings Create_PdfSignSettingsForDumb(string file, TElX509Certificate certForSign)
        {
            SignSettings newSettings = null;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Pre-sizes the signature box in whole millimetres from the certificate text and
                // background image.
                var signingImageDimensions = Get_AutomaticWidthHeight(certForSign);         //v mm
                var vm_window = new ChooseSignaturePositionWindow_ViewModel();
                vm_window.Set_DocumentFullPath(file);
                vm_window.Set_SignatureAutoSize(signingImageDimensions.Width, signingImageDimensions.Height);
                vm_window.Set_AutoSizePosition(true);
                var signPositionWindow = new ChooseSignaturePositionWindow(vm_window)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                var windowsResult = signPositionWindow.ShowDialog();

                if (vm_window.WasClosedManualy)
                    return;

                (int pageIndex, bool pageAutomaticSized, SignPositionVO positionVO) = vm_window.Get_SelectedSignature();
                // Copies _settings so the chosen position affects only this file, not the shared
                // PDFSign.
                var tmpSign = new SignSettings(this._settings);
                tmpSign.SignLook.Pages.CustomPages = true;
                // The dialog's page index is zero-based and the page list is one-based, e.g. index
                // 0 gives "1"; clearing First and Last leaves only this page.
                tmpSign.SignLook.Pages.CustomPageValues = (pageIndex + 1).ToString();
                tmpSign.SignLook.Pages.FirstPage = false;
                tmpSign.SignLook.Pages.LastPage = false;

                // Width and height are both automatic or both fixed, following the single flag
                // returned by the dialog.
                tmpSign.SignLook.Position.AutomaticHeight = pageAutomaticSized;
                tmpSign.SignLook.Position.AutomaticWidth = pageAutomaticSized;
                tmpSign.SignLook.Position.HeightMM = positionVO.Height;
                // The dialog's corner is translated with the top/bottom-swapping map before the
                // offsets are stored.
                tmpSign.SignLook.Position.PositionRelativeTo = RelativeCornerMap[positionVO.RelativeCorner];
                tmpSign.SignLook.Position.RelativePositionXMM = positionVO.RelativeX;
                tmpSign.SignLook.Position.RelativePositionYMM = positionVO.RelativeY;
                tmpSign.SignLook.Position.WidthMM = positionVO.Width;

                newSettings = tmpSign;
            });
            GC.Collect();

            return newSettings;
        }

        (int Width, int Height) Get_AutomaticWidthHeight(TElX509Certificate certForSign)
        {
            // Measures the text lines built from the certificate and sign look, then combines that
            // text area with the background image size and position into the full signature size.
            SignatureTextAreaCalculator sizeCalculator = new SignatureTextAreaCalculator();
            List<(string Text, FontItem Font)> _LabelParts = TextLinesCreator.Create(new TextLinesCreator_CertData(certForSign), new TextLinesCreator_TextData(this._settings.SignLook));
            sizeCalculator.Set_Texts(_LabelParts);

            double width = sizeCalculator.Compute_WidthMM();
            double height = sizeCalculator.Compute_HeightMM();

            var imageDim = Others.GetImageDimensionsMM(this._settings.SignLook.BackgroundImageFile); //v mm
            TextAreaDimension _TextAreaDimension = new TextAreaDimension(new Dimension_TD(width, height), true, true);
            // The first argument tells the calculator whether there is any text at all, so an
            // image-only signature can be sized.
            SignatureSizeCalculator _SignatureAutoSizeCalculator = SignatureSizeCalculator.Compute((_LabelParts.Count > 0), _TextAreaDimension, imageDim, _eImagePositionMap[this._settings.SignLook.BackgroundImageFilePosition]);
            // Rounds up to whole millimetres, e.g. 41.2 × 17.05 becomes 42 × 18, so the box never
            // ends up smaller than the computed size.
            return ((int)Math.Ceiling(_SignatureAutoSizeCalculator.SignatureDimension.Width), (int)Math.Ceiling(_SignatureAutoSizeCalculator.SignatureDimension.Height));
        }


        /// <summary>
        /// True only for a visible signature whose profile selects neither first, last nor custom
        /// pages, so the page must come from the user. An invisible signature never needs the
        /// dialog.
        /// </summary>
        bool Helper_IsSignningForDumb()
        {
            var profileSignLook = _signProfile.SignSettings.SignLook;
            if (profileSignLook.Visibility)
            {
                bool isFirstLastPage = profileSignLook.Pages.LastPage || profileSignLook.Pages.FirstPage;
                bool _isCustomPages = profileSignLook.Pages.CustomPages;
                if (!isFirstLastPage && !_isCustomPages)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every PDFSign made here shares this instance's logs and the embedded source fonts, so
        /// SaveAndFlushLog covers signatures from both paths.
        /// </summary>
        PDFSign Helper_Get_Create_PdfSign(SignSettings settings)
        {
            var pdfSign = new PDFSign(settings, PDF_Log, CertValid_Log);
            pdfSign.Set_sourceFontsToEmbeded(EmbededFonts.SourceFontsToEmbeded);
            return pdfSign;
        }

    }
}
