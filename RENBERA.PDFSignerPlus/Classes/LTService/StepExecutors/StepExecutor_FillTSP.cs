/*
 * Runs a timestamping pass on a PDF through PDFSign, using the task's configured TSP. Run calls
 * AddTSP, which copies the working file to a new temp name and reads the signature layout from the
 * copy. When CanAddDTSP finds a plain PDF signature after the last document timestamp, it calls
 * AddDocumentTimestampData with shouldChangeLastTsp; otherwise the copy stays unchanged. The
 * returned record points at the copy, and the previous working file is queued for deletion in
 * AfterSuccessfullRun. Permanent library errors are rewrapped as StepPermanentException so Run
 * reports them as permanent.
 */
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Classes.LTService.Helpers;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_FillTSP : StepExecutorBase, IStepExecutor
    {
        /// <summary>
        /// Run clears this at the start of every attempt, so only the working file of the current
        /// successful attempt is deleted.
        /// </summary>
        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_FillTSP(bool isFakeMode)
            : base(isFakeMode)
        {
        }

        public void AfterSuccessfullRun()
        {
            _fileDeleter.DeleteAll();
        }

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            AdditionalData additionalData = new AdditionalData();

            try
            {
                _fileDeleter.Clear();
                return new ExecutorResult(AddTSP(fileVO, atConfig, additionalData))
                    .Set_AdditionalData(additionalData);
            }
            catch (StepPermanentException ex)
            {
                return new ExecutorResult(ex, isPermanent: true).Set_AdditionalData(additionalData);
            }
            catch (Exception ex)
            {
                return new ExecutorResult(ex, isPermanent: false).Set_AdditionalData(additionalData);
            }
        }

        private ProcessedFileVO AddTSP(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            base.CheckExistenceFile(workingFilenameFull);

            var newTempFilename = Get_NewFileName_BaseOn(fileVO.WorkingFilename);
            var newTempFilenameFull = FileHelper.FindNotExist_FileName(Path.Combine(atConfig.WorkingFolder, newTempFilename));
            // The timestamp is written into this copy, so a failure leaves the previous working
            // file as it was.
            File.Copy(workingFilenameFull, newTempFilenameFull);

            if (base.IsNotFakeMode)
            {
                try
                {
                    // atConfig.TSPId.Value throws InvalidOperationException when no TSP is
                    // configured, and Run reports that as non-permanent. The throw happens even
                    // when no timestamp would be due.
                    RunAddTSP(newTempFilenameFull, additionalData, tspId: atConfig.TSPId.Value);
                }
                catch (Signing.PDF.PDFSignException ex)
                {
                    if (ex.IsPermanentException)
                    {
                        throw new StepPermanentException(ex.Message, ex);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (SBPDF.EElPDFSignatureError ex)
                {
                    // Only this one error code from the PDF library is treated as permanent. Other
                    // errors of this type are rethrown and reported as non-permanent.
                    if (ex.ErrorCode == 721178)
                    {
                        throw new StepPermanentException(ex.Message, ex);
                    }
                    else
                    {
                        throw;
                    }
                }
            }


            // Not reached when timestamping throws, so the previous working file is kept for a
            // retry.
            _fileDeleter.Add(workingFilenameFull);

            return new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(newTempFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(newTempFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(newTempFilenameFull)
            };
        }

        private void RunAddTSP(string fullFilename, AdditionalData additionalData, Guid? tspId)
        {
            var tspSettings = GetTSPSettings(tspId);

            var signSettings = new SignSettings();
            signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();
            Helpers.ObjectMappings.Map(tspSettings.TSPData, signSettings.TSP_Settings);
            signSettings.TSP_Settings.IncludeTSP = true;
            signSettings.HashAlgorithm = SignSettings.eHashAlgorithm.sha256;

            var certValidationLog = new CertValidationLog();
            var pdfLog = new PDFLog();

            var pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);

            try
            {
                // The layout is read from the temp copy, which at this point has the same content
                // as the working file.
                var layouts = pdfSign.GetSignatureLayout(fullFilename);
                // When no timestamp is due nothing is written, but the step still succeeds with
                // the unchanged copy.
                if (CanAddDTSP(layouts))
                {
                    pdfSign.AddDocumentTimestampData(fullFilename, canAddDTSP: false, shouldChangeLastTsp: true);
                }
            }
            catch
            {
                additionalData.CertValidationLog = certValidationLog.GetLog_AsString();
                additionalData.PDFLog = pdfLog.GetLog_AsString();
                throw;
            }
        }

        /// <summary>
        /// Returns true only if at least one PDFSignature entry follows the last document
        /// timestamp. For [PDFSignature, document timestamp, PDFSignature], the last timestamp is
        /// at index 1 and the scan from 2 finds a signature, so the result is true. [PDFSignature,
        /// document timestamp] ends in the timestamp, so the result is false. An empty layout is
        /// false.
        /// </summary>
        public static bool CanAddDTSP(PDFSign.eSignatureLayout[] layout)
        {
            if (layout.Length == 0)
            {
                return false;
            }

            var lastDtsIndex = PDFHelpers.GetIndex_LastDTsp(layout);
            // Nothing follows the last document timestamp, so there is no signature left for it to
            // cover.
            if (lastDtsIndex == layout.Length - 1)
            {
                return false;
            }

            // Scanning starts just after the last document timestamp; entries before it are
            // ignored.
            lastDtsIndex++;
            var canChangeLastTsp = false;

            for (; lastDtsIndex < layout.Length; lastDtsIndex++)
            {
                if (layout[lastDtsIndex] == PDFSign.eSignatureLayout.PDFSignature)
                {
                    canChangeLastTsp = true;
                    break;
                }
            }

            return canChangeLastTsp;
        }

        private Settings.TSPSettings.TSPVOs.TSPVO GetTSPSettings(Guid? tspId)
        {
            return TSPSettings.Current.GetTSP(tspId.Value);
        }

        internal class AdditionalData
        {
            public string? CertValidationLog { get; set; }
            public string? PDFLog { get; set; }
        }

    }

}
