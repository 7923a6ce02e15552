/*
 * Adds a document timestamp to the file being processed, as one step of a per-file pipeline. Run
 * delegates to AddDocumentTimestamp. That method returns a skip when the task has timestamps
 * disabled. Otherwise it copies the working file to a new temp name in the working folder, stamps
 * the copy through PDFSign (except in fake mode) and returns a file record that points at the
 * copy. The previous working file is only queued in _fileDeleter and is deleted when
 * AfterSuccessfullRun is called, so a failed run leaves it in place. PDF and certificate logs are
 * captured into AdditionalData only when PDFSign throws.
 */
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Enums;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_DocumentTimestamp : StepExecutorBase, IStepExecutor
    {
        /// <summary>
        /// Holds the files to remove after the step succeeds. Run clears it at the start of each
        /// attempt, so paths queued by an earlier attempt are never deleted by a later one.
        /// </summary>
        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_DocumentTimestamp(bool isFakeMode)
            : base(isFakeMode)
        {
        }


        public void AfterSuccessfullRun()
        {
            // The previous working file is removed only once the run has been accepted as
            // successful. Until then the old and the new working files exist side by side.
            _fileDeleter.DeleteAll();
        }

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            AdditionalData additionalData = new AdditionalData();

            try
            {
                _fileDeleter.Clear();

                (var retFileVo, var exit) = AddDocumentTimestamp(fileVO, atConfig, additionalData);
                if (exit)
                {
                    // A disabled step reports a skip without attached AdditionalData, since
                    // nothing was attempted and no file was copied.
                    return new ExecutorResult(skip: true);
                }

                return new ExecutorResult(retFileVo).Set_AdditionalData(additionalData);
            }
            catch (StepPermanentException ex)
            {
                // StepPermanentException comes from permanent PDFSignException errors rewrapped in
                // AddDocumentTimestamp. Every other exception, including file copy errors, is
                // reported as non-permanent.
                return new ExecutorResult(ex, isPermanent: true).Set_AdditionalData(additionalData);
            }
            catch (Exception ex)
            {
                return new ExecutorResult(ex, isPermanent: false).Set_AdditionalData(additionalData);
            }
        }

        private (ProcessedFileVO retFileVo, bool exit) AddDocumentTimestamp(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            if (!atConfig.DocumentTimestamp_Enable)
            {
                return (null, exit: true);
            }

            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            base.CheckExistenceFile(workingFilenameFull);

            var newTempFilename = Get_NewFileName_BaseOn(fileVO.WorkingFilename);
            var newTempFilenameFull = FileHelper.FindNotExist_FileName(Path.Combine(atConfig.WorkingFolder, newTempFilename));
            // The stamp is applied to this copy rather than to the working file, so a failure
            // leaves the previous working file intact for the next attempt.
            File.Copy(workingFilenameFull, newTempFilenameFull);

            // In fake mode the copy is passed on unchanged, so the pipeline still moves to a new
            // temp file without contacting a TSP.
            if (base.IsNotFakeMode)
            {
                try
                {
                    RunDocumentTimestamp(newTempFilenameFull, additionalData, atConfig.TSPId);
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
            }


            // Reached only after stamping succeeded. If RunDocumentTimestamp throws, nothing is
            // queued and nothing is deleted.
            _fileDeleter.Add(workingFilenameFull);

            // Size and validity date are read from the new copy because stamping changes both.
            var retFileVO = new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(newTempFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(newTempFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(newTempFilenameFull)
            };

            return (retFileVO, exit: false);
        }

        private void RunDocumentTimestamp(string fullFilename, AdditionalData additionalData, Guid? dbTspId)
        {
            var tspSettings = GetTSPSettings(dbTspId);

            var signSettings = new SignSettings();
            // Revocation checking requires OCSP. The configured TSP's data is mapped onto the sign
            // settings, TSP inclusion is forced on, and SHA-256 is used for hashing.
            signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();
            Helpers.ObjectMappings.Map(tspSettings.TSPData, signSettings.TSP_Settings);
            signSettings.TSP_Settings.IncludeTSP = true;
            signSettings.HashAlgorithm = SignSettings.eHashAlgorithm.sha256;

            var certValidationLog = new CertValidationLog();
            var pdfLog = new PDFLog();

            var pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);

            try
            {
                pdfSign.AddDocumentTimestampData(fullFilename, canAddDTSP: true, shouldChangeLastTsp: true);
            }
            catch
            {
                // The logs are read only on failure and stored in additionalData before
                // rethrowing, so Run can attach them to the failed ExecutorResult.
                additionalData.CertValidationLog = certValidationLog.GetLog_AsString();
                additionalData.PDFLog = pdfLog.GetLog_AsString();
                throw;
            }
        }

        private Settings.TSPSettings.TSPVOs.TSPVO GetTSPSettings(Guid? tspId)
        {
            // tspId.Value throws InvalidOperationException when the task has no TSP id. Run
            // reports that as a non-permanent failure.
            return TSPSettings.Current.GetTSP(tspId.Value);
        }
        internal class AdditionalData
        {
            public string? CertValidationLog { get; set; }
            public string? PDFLog { get; set; }
        }
    }
}
