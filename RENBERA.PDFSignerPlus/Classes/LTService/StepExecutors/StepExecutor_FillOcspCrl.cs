/*
 * Adds revocation (OCSP/CRL) data to a signed PDF, but only once the file is eligible. Run first
 * calls WaitBeforeFill, which asks PDFSign.CanFillRevocationData using an externally fetched
 * current time and a minimum distance from signing. If the file is not yet eligible, Run returns a
 * wait result without touching any file. When it is eligible, AddOcspCrl copies the working file
 * to a new temp name, adds revocation data to the copy and returns a record for it. The old
 * working file is queued for deletion in AfterSuccessfullRun. Signatures without timestamps turn
 * into a permanent failure.
 */
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Shared.Helpers;
using RENBERA.Shared.Tools.AppLogProxy;
using RENBERA.Signing.Enums.PDFSign;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using System;
using System.Configuration.Provider;
using System.IO;
using System.Numerics;
using static RENBERA.Signing.PDF.PDFSign;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_FillOcspCrl : StepExecutorBase, IStepExecutor
    {
        /// <summary>
        /// Supplies the current time from outside the machine. Its result is cached in
        /// _currentDate, and _lastLocalDateTime records the local UTC time of that fetch.
        /// </summary>
        ExternalCurrentDatetime _currentDateService;
        DateTime _currentDate;
        DateTime _lastLocalDateTime;
        IAppLogProxy _appLogProxy;
        /// <summary>
        /// Passed to CanFillRevocationData as the minimum distance between signing and the current
        /// time. It is one day unless the debug override below runs.
        /// </summary>
        TimeSpan _minSignTimeDistance;

        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_FillOcspCrl(bool isFakeMode, IAppLogProxy appLogProxy)
            : base(isFakeMode)
        {
            _appLogProxy = appLogProxy;
            _currentDateService = new ExternalCurrentDatetime(appLogProxy);
            _minSignTimeDistance = new TimeSpan(days: 1, 0, 0, 0);
            // The Conditional("DEBUG") attribute makes the compiler drop this call outside DEBUG
            // builds, so only DEBUG builds shorten the distance to ten minutes.
            Set_DebudMinTimestamp();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void Set_DebudMinTimestamp()
        {
            _minSignTimeDistance = new TimeSpan(0, 10, 0);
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
                // Checked before any file copy, so a waiting file produces no temp file and
                // nothing is queued for deletion.
                if (WaitBeforeFill(fileVO, atConfig, additionalData))
                {
                    var waitResult = new ExecutorResult();
                    // The eligibility check returned normally, so the log fields in additionalData
                    // are still null here.
                    waitResult.Set_Wait(true).Set_AdditionalData(additionalData);
                    return waitResult;
                }
                return new ExecutorResult(AddOcspCrl(fileVO, atConfig, additionalData)).Set_AdditionalData(additionalData);
            }
            catch (StepPermanentException ex)
            {
                // Also receives the StepPermanentException thrown in CheckWaitBeforeFill for
                // missing TSPs. It passes unchanged through WaitBeforeFill because it is not a
                // PDFSignException.
                return new ExecutorResult(ex, isPermanent: true).Set_AdditionalData(additionalData);
            }
            catch (Exception ex)
            {
                return new ExecutorResult(ex, isPermanent: false).Set_AdditionalData(additionalData);
            }
        }

        private bool WaitBeforeFill(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            base.CheckExistenceFile(workingFilenameFull);

            // Fake mode never waits. Files go straight to AddOcspCrl, which then only copies them.
            if (IsFakeMode)
            {
                return false;
            }

            try
            {
                return CheckWaitBeforeFill(workingFilenameFull, additionalData);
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

        private ProcessedFileVO AddOcspCrl(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            base.CheckExistenceFile(workingFilenameFull);

            var newTempFilename = Get_NewFileName_BaseOn(fileVO.WorkingFilename);
            var newTempFilenameFull = FileHelper.FindNotExist_FileName(Path.Combine(atConfig.WorkingFolder, newTempFilename));
            // Revocation data is written into this copy, so the previous working file survives a
            // failure.
            File.Copy(workingFilenameFull, newTempFilenameFull);


            if (base.IsNotFakeMode)
            {
                try
                {
                    RunAddCRLOcsp(newTempFilenameFull, additionalData);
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


            // Reached only when adding revocation data succeeded or was skipped by fake mode.
            _fileDeleter.Add(workingFilenameFull);

            return new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(newTempFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(newTempFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(newTempFilenameFull)
            };
        }

        private bool CheckWaitBeforeFill(string fullFilename, AdditionalData additionalData)
        {

            var signSettings = new SignSettings();
            signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();

            var certValidationLog = new CertValidationLog();
            var pdfLog = new PDFLog();

            var pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);

            try
            {
                var currentDtm = GetCurrentDatetime();
                // Compares the file's signatures against currentDtm and _minSignTimeDistance. The
                // result decides between failing, waiting and filling.
                var canFillRes = pdfSign.CanFillRevocationData(fullFilename, currentDtm, _minSignTimeDistance);
                if (canFillRes == CanFillOcspCRL.NotEligible_MissingTSP)
                {
                    throw new StepPermanentException("Not all signatures has TSP");
                }
                else if (canFillRes != CanFillOcspCRL.Eligible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                // This catch also sees the StepPermanentException thrown above, so its logs are
                // captured too before rethrowing.
                additionalData.CertValidationLog = certValidationLog.GetLog_AsString();
                additionalData.PDFLog = pdfLog.GetLog_AsString();
                throw;
            }
        }

        private void RunAddCRLOcsp(string fullFilename, AdditionalData additionalData)
        {
            var signSettings = new SignSettings();
            signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();

            var certValidationLog = new CertValidationLog();
            var pdfLog = new PDFLog();

            var pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);

            try
            {
                pdfSign.AddRevocationData(fullFilename, canFillForAllTSP: true, shouldBeValid: false);
            }
            catch
            {
                // Logs are stored only on failure so Run can attach them to the error result.
                additionalData.CertValidationLog = certValidationLog.GetLog_AsString();
                additionalData.PDFLog = pdfLog.GetLog_AsString();
                throw;
            }
        }

        private DateTime GetCurrentDatetime()
        {
            // Refreshes the cached external time at most once per ten minutes of local time. On
            // the first call _lastLocalDateTime is DateTime.MinValue, so that call always fetches.
            // Between refreshes the same cached value is returned, without adding the elapsed
            // time. For example, a value fetched at 12:00 is still returned at 12:07, and a call
            // after 12:10 fetches again.
            if ((DateTime.UtcNow - _lastLocalDateTime).TotalMinutes > 10)
            {
                _currentDate = _currentDateService.Get_CurrentUtc();
                _lastLocalDateTime = DateTime.UtcNow;
            }

            return _currentDate;
        }

        internal class AdditionalData
        {
            public string? CertValidationLog { get; set; }
            public string? PDFLog { get; set; }
            public DateTime? DocumentValidTo { get; set; }
        }
    }

}
