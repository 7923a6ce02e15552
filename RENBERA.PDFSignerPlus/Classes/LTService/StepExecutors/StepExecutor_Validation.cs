/*
 * Runs the validation step of the processing pipeline on one working file. Run calls Validate and
 * turns its outcome into an ExecutorResult, marking permanent failures apart from other failures.
 * Validate checks that the file exists, runs signature validation unless fake mode is on, and
 * returns an updated copy of the file record. RunValidation gives the validator the global proxy
 * settings and, when signatures fail, writes a per-signature report into AdditionalData, which Run
 * attaches to the result in every case.
 */
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.Signing.Enums.PDFVerifier;
using RENBERA.Signing.Validation.Pades;
using RENBERA.Signing.Validation.Pades.VO;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    internal class StepExecutor_Validation : StepExecutorBase, IStepExecutor
    {
        public StepExecutor_Validation(bool isFakeMode) : base(isFakeMode)
        {
        }

        /// <summary>
        /// This step has nothing to do after a successful run.
        /// </summary>
        public void AfterSuccessfullRun()
        {
        }

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            // Created before the try so that the log filled in by a failed validation still
            // reaches the result.
            AdditionalData additionData = new AdditionalData();
            try
            {
                ProcessedFileVO retFileVO = Validate(fileVO, atConfig, additionData);
                return new ExecutorResult(retFileVO).Set_AdditionalData(additionData);
            }
            catch (StepPermanentException ex)
            {
                // The second argument is true only for StepPermanentException, which Validate
                // raises for any validation error.
                return new ExecutorResult(ex, true).Set_AdditionalData(additionData);
            }
            catch (Exception ex)
            {
                return new ExecutorResult(ex, false).Set_AdditionalData(additionData);
            }
        }

        private ProcessedFileVO Validate(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig, AdditionalData additionalData)
        {
            // WorkingFilename is relative to the task's working folder.
            string fullFilename = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename);
            // Runs in fake mode too; errors here are not wrapped, so Run reports them with false.
            CheckExistenceFile(fullFilename);
            if (IsNotFakeMode)
            {
                try
                {
                    RunValidation(fullFilename, additionalData);
                }
                catch (Exception ex)
                {
                    // Any validator failure, invalid signatures included, is rewrapped as
                    // permanent so that Run marks it that way.
                    throw new StepPermanentException(ex.Message, ex);
                }
            }
            // Builds a new record from the original, refreshing the name, size and valid-to date
            // from the file on disk; the size and date are read even in fake mode.
            return new ProcessedFileVO(fileVO)
            {
                WorkingFilename = Path.GetFileName(fullFilename),
                FileSize = Shared.Helpers.FileHelper.Get_Filesize_NoExp(fullFilename),
                DocumentValidToDate = Get_DocumentValidToDate(fullFilename),
            };
        }

        private void RunValidation(string fullFilename, AdditionalData additionalData)
        {
            ValidateSettingsVO validateSettings = new ValidateSettingsVO()
            {
            };
            PadesValidatorNewSettings newValidSettings = new PadesValidatorNewSettings();
            // Takes a copy of the global proxy settings and maps it onto the validator's proxy
            // settings, so the validator goes through the configured proxy.
            GlobalSettings.GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), newValidSettings.ProxySettings);
            PadesValidatorNew validator = new PadesValidatorNew(newValidSettings);
            ValidationResults results = validator.Validate(fullFilename, null, validateSettings, null);
            // Documents with a document-level signature are rejected as unsupported before any
            // result is checked.
            if (results.GlobalResultState == ValidationResults.ResultState.NotSupported_Document_Sign)
            {
                throw new Exception("Not supported validation document with document signature");
            }
            ValidationResultVO[] validResults = results.ValidResults;
            // Passes only when there is at least one result and every result is valid; an empty
            // array fails the first test. For example, three signatures with one invalid fail, and
            // only the invalid one is written to the log.
            if (validResults.Any(x => x.IsValid) == false || validResults.Any(x => x.IsValid == false))
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < validResults.Length; i++)
                {
                    // The zero-based index i labels each signature in the log; valid signatures
                    // are skipped inside the call.
                    LogOneInvalidSignature(sb, validResults[i], i);
                }
                // Stored before the throw so the report survives into the result.
                additionalData.CertValidationLog = sb.ToString();
                throw new Exception("Some signature not valid");
            }
        }

        private void LogOneInvalidSignature(StringBuilder sb, ValidationResultVO validResult, int index)
        {
            if (validResult.IsValid)
            {
                return;
            }
            sb.Append("#######################################");
            sb.Append("#######################################");
            sb.Append("#######################################");
            sb.AppendFormat("Signature {0}\n", index);
            sb.AppendFormat("Issuer: {0}\n", validResult.SigningCertNew.Issuer);
            sb.AppendFormat("Subject: {0}\n", validResult.SigningCertNew.Subject);

            // One block per certificate result, giving its subject, validity, chain validity with
            // reasons joined by " ; ", qualification and full validation log.
            for (int i = 0; i < validResult.CertValidResultsNew.Length; i++)
            {
                CertValidResultNewVO certValidResult = validResult.CertValidResultsNew[i];

                sb.AppendLine("//////////////////////");
                sb.AppendLine("//////////////////////");
                sb.AppendLine("SignnigCert:");
                sb.AppendFormat("Subject: {0}\n", certValidResult.CertSubjectRDN);
                sb.AppendFormat("Validation result: {0}\n", certValidResult.Validity.ToString());
                sb.AppendFormat("Chain Validation result: {0}\n", certValidResult.ChainValidity.ToString());
                sb.AppendFormat("Chain Validation reasons: {0}\n", string.Join(" ; ", certValidResult.ChainValidityReasons));
                sb.AppendFormat("Qualified: {0}\n", certValidResult.IsQualified.ToString());
                sb.AppendLine("-------------------------------");
                sb.AppendLine("----- Validation log ----------");
                sb.AppendLine(certValidResult.ValidationLog);
            }
        }

        /// <summary>
        /// Extra output of the step, carried alongside the result whether the step succeeds or
        /// fails.
        /// </summary>
        internal class AdditionalData
        {
            public string CertValidationLog { get; set; }
            public string PDFLog { get; set; }
        }
    }
}
