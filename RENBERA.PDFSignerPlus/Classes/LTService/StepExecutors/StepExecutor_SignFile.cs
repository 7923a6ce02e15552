/*
 * Signs the working file with a configured profile and certificate before archiving. Run delegates
 * to SignFile, which returns a skip when signing is disabled for the task. Otherwise it copies the
 * working file to a new temp name, signs the copy through PDFSign (except in fake mode) and
 * returns a record for it. The previous working file is queued in _fileDeleter and deleted by
 * AfterSuccessfullRun. The signing certificate comes either from a file with an encrypted password
 * or from the certificate store, looked up by SHA-256 fingerprint.
 */
using RENBERA.PDFSignerPlus.Classes.LTService.Helpers;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Signing.Logs;
using RENBERA.Signing.PDF;
using RENBERA.Signing.PDF.Logs;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.PDF.Tools;
using log4net;
using SBX509;
using System;
using System.Data.Common;
using System.IO;
using System.Windows.Media.Animation;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_SignFile : StepExecutorBase, IStepExecutor
    {
        /// <summary>
        /// Supplies the PAdES profiles. The task config holds only a profile id, which is looked up
        /// here on each sign.
        /// </summary>
        ProfileSettings _profileSettings;
        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_SignFile(bool isFakeMode, ProfileSettings profileSettings)
            : base(isFakeMode)
        {
            _profileSettings = profileSettings;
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

                (var retFileVo, var exit) = SignFile(fileVO, atConfig, additionalData);
                if (exit)
                {
                    // Disabled signing yields a skip with no file copied and nothing queued for
                    // deletion.
                    return new ExecutorResult(skip: true);
                }

                return new ExecutorResult(retFileVo).Set_AdditionalData(additionalData);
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

        private (ProcessedFileVO retFileVo, bool exit) SignFile(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            if (!atConfig.SignBeforeArchivation_Enable)
            {
                return (null, exit: true);
            }

            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            base.CheckExistenceFile(workingFilenameFull);

            var newTempFilename = Get_NewFileName_BaseOn(fileVO.WorkingFilename);
            var newTempFilenameFull = FileHelper.FindNotExist_FileName(Path.Combine(atConfig.WorkingFolder, newTempFilename));
            // Signing modifies this copy, so a failed sign leaves the previous working file
            // unchanged.
            File.Copy(workingFilenameFull, newTempFilenameFull);

            try
            {
                if (base.IsNotFakeMode)
                {
                    RunSign(newTempFilenameFull, atConfig, additionalData);
                }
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

            // Not reached when signing throws, so the previous working file is kept for a retry.
            _fileDeleter.Add(workingFilenameFull);

            var retFileVO = new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(newTempFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(newTempFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(newTempFilenameFull)
            };

            return (retFileVO, exit: false);
        }

        private void RunSign(string fullFilename, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            // new Guid throws FormatException for a malformed profile id. That error is not a
            // PDFSignException, so Run reports it as non-permanent.
            SignSettings signSettings = Settings.SettingsManager.GetSignSettings_FromProfile(_profileSettings.PAdESManipulator.Get(new Guid(atConfig.SignBeforeArchivation_ProfileId)));
            // The library makes no backup of its own; the previous working file stays on disk
            // until AfterSuccessfullRun.
            signSettings.CreateBackupBeforeSign = false;
            signSettings.OcspCrlSettings.Init_MandatoryOCSPOnly();

            // Loaded before the try below, so certificate errors propagate without the PDF and
            // certificate logs being captured.
            TElX509Certificate signCert = GetSignCert(atConfig);

            var certValidationLog = new CertValidationLog();
            var pdfLog = new PDFLog();

            var pdfSign = new PDFSign(signSettings, pdfLog, certValidationLog);
            pdfSign.Set_sourceFontsToEmbeded(EmbededFonts.SourceFontsToEmbeded);
            try
            {
                pdfSign.Sign(fullFilename, signCert);
            }
            catch
            {
                // Logs are copied only on failure so Run can attach them to the error result.
                additionalData.CertValidationLog = certValidationLog.GetLog_AsString();
                additionalData.PDFLog = pdfLog.GetLog_AsString();
                throw;
            }
        }

        private TElX509Certificate GetSignCert(ArchivationTaskConfigVO atConfig)
        {
            // The file option is checked first, so it wins when both certificate sources are
            // enabled in the config.
            if (atConfig.SignBeforeArchivation_UseCertPath)
            {
                TElX509Certificate cert = new TElX509Certificate();
                // The stored password is decrypted and turned into a plain string for
                // LoadFromFileAuto.
                string pass = atConfig.SignBeforeArchivation_CertPASS.DecryptString().ToInsecureString();
                cert.LoadFromFileAuto(atConfig.SignBeforeArchivation_CertPath, pass);
                GC.Collect(0);
                return cert;
            }
            else if (atConfig.SignBeforeArchivation_UseFromCertStore)
            {
                // The certificate is taken from the store entry whose SHA-256 fingerprint matches
                // the one saved in the task config.
                return CertificateStorageReader.GetCert_BySHA256(atConfig.SignBeforeArchivation_Store_CertFingerPrint_SHA256).Cert;
            }
            else
            {
                // Neither certificate source is configured. This plain Exception is reported by
                // Run as non-permanent.
                throw new Exception("Certificate for sign not set.");
            }
        }

        internal class AdditionalData
        {
            public string? CertValidationLog { get; set; }
            public string? PDFLog { get; set; }
        }
    }
}
