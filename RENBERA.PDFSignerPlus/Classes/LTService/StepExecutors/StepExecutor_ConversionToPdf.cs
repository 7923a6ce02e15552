/*
 * Converts the working file to PDF/A before signing when the task's sign profile asks for it, and
 * reports the converted file as the new state. Run maps the outcome to an ExecutorResult. Any
 * setting that turns the step off gives a skip, a missing file or failed conversion gives a
 * permanent error, and anything else gives a non-permanent error. The old working file and the
 * converter log are only queued; AfterSuccessfullRun deletes them once the caller accepts the
 * result.
 */
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.Shared.Helpers;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Utils;
using static RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileMapping;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    internal class StepExecutor_ConversionToPdf : StepExecutorBase, IStepExecutor
    {
        private FileDeleter _fileDeleter = new FileDeleter(2);
        private ProfileSettings _profileSettings;
        public StepExecutor_ConversionToPdf(bool isFakeMode, ProfileSettings profileSettings) : base(isFakeMode) 
        {
            _profileSettings = profileSettings;
        }
        public void AfterSuccessfullRun() 
        {
            _fileDeleter.DeleteAll();
        }

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            try
            {
                // Drops anything queued by an earlier call that never reached AfterSuccessfullRun,
                // so those files are not deleted later.
                _fileDeleter.Clear();

                (ProcessedFileVO fileVOResult, bool notProcessed) r = ConvertFile(fileVO, atConfig);

                if (r.notProcessed) return new ExecutorResult(true);

                return new ExecutorResult(r.fileVOResult);
            }
            catch (StepPermanentException ex)
            {
                return new ExecutorResult(ex, true);
            }
            catch (Exception ex)
            {
                // Any other exception, for example from a profile id that new Guid cannot parse,
                // is reported as non-permanent.
                return new ExecutorResult(ex, false);
            }
        }

        
        private (ProcessedFileVO fileVOResult, bool notProcessed)  ConvertFile(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            // The step skips, with no error, in these cases: signing before archivation is off, no
            // profile is set, the profile enables neither conversion, or the file's type has no
            // enabled conversion.
            if (!atConfig.SignBeforeArchivation_Enable) return (null, true);

            if (string.IsNullOrEmpty(atConfig.SignBeforeArchivation_ProfileId)) return (null, true);

            string currentWorkingFile= Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);

            CheckExistenceFile(currentWorkingFile);            

            var profileVO = _profileSettings.PAdESManipulator.Get(new Guid(atConfig.SignBeforeArchivation_ProfileId));

            if (!profileVO.SignSettings.EnableConversionDocToPdf_BeforeSign 
                && !profileVO.SignSettings.EnableConversionPdfToPdf_BeforeSign)
            {
                return (null, true);
            }


            FileTypeDetector.FileType fType = FileTypeDetector.Default.Get_FileType(currentWorkingFile);

            // Every file type other than Doc takes the PDF-to-PDF/A path.
            bool isDoc = fType == FileTypeDetector.FileType.Doc;

            string fileName_PdfResult = string.Empty;
            if (isDoc)
            {
                if (profileVO.SignSettings.EnableConversionDocToPdf_BeforeSign)
                {
                    fileName_PdfResult = Convert_DocToPdfA(currentWorkingFile, profileVO);
                }
                else
                {
                    return (null, true);
                } 
            }
            else
            {
                if (profileVO.SignSettings.EnableConversionPdfToPdf_BeforeSign)
                {
                    fileName_PdfResult = Convert_PdfToPdfA(currentWorkingFile, profileVO);
                }
                else
                {
                    return (null, true);
                }
            }


            // The input is queued for deletion only after a conversion has produced output.
            _fileDeleter.Add(currentWorkingFile);

            // Copies the incoming state and replaces the working name, size and validity end with
            // those of the converted file.
            return (new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(fileName_PdfResult),
                FileSize = FileHelper.Get_Filesize_NoExp(fileName_PdfResult),
                DocumentValidToDate = Get_DocumentValidToDate(fileName_PdfResult)
            }, false);
        }

        string Convert_DocToPdfA(string inputFullName, Classes.Settings.ProfileSettings.PAdES.ProfilePAdESVO signProfile)
        {
            global::GemBox.Document.PdfConformanceLevel pdfLevel = ConversionPdfTypeMap.MapByKey(signProfile.SignSettings.ConversionPdfType);

            // The output is written next to the input with ".pdf" appended. For example,
            // "ab12cd.docx" gives "ab12cd.docx.pdf", or whatever name FindNotExist_FileName
            // returns for it.
            string outputFullName = FileHelper.FindNotExist_FileName(inputFullName + ".pdf");

            try
            {
                ConvertDocToPdf.Default.Convert(inputFullName, outputFullName, pdfLevel);
            }
            catch (Exception ex)
            {
                throw new StepPermanentException("Fail conversion DOC to PDFA", ex);
            }

            return outputFullName;
        }

        string Convert_PdfToPdfA(string inputFullName, Classes.Settings.ProfileSettings.PAdES.ProfilePAdESVO signProfile)
        {
            ConvertorPDFToPdfA.eDocumentType documentType = 
                ConvertorPDFToPdfA.DocumentTypeFromProfilePAdESMapper.MapByKey(signProfile.SignSettings.ConversionPdfToPdfType);

            string outputFullName = FileHelper.FindNotExist_FileName(inputFullName + ".pdf");

            var tmp = new ConvertorPDFToPdfA();

            try
            {
                tmp.Convert(inputFullName, outputFullName, documentType);
            }
            catch (Exception ex)
            {
                // Writes the converter's log for this input to the LT service log before failing.
                PDFSignerPlus.Utils.Helper_Log.Log_pdf2pdf(LogServiceLT.Get(), tmp, inputFullName);
                throw new StepPermanentException("Fail conversion PDF to PDFA", ex);
            }
            // This line is reached only on success, so the converter log is kept when the
            // conversion fails.
            _fileDeleter.Add(tmp.GetLogFileName());

            return outputFullName;
        }
    }
}
