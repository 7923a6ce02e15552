/*
 * Validates the signatures in a batch of files one at a time and turns each result from
 * PadesValidatorNew into a ValidateFileData_Model holding one ValidateSignature_Model per
 * signature. Run raises a per-file progress event, calls ValidateFile and then checks the flag set
 * by CancelRun. While Validate runs, the validator reports each signature through
 * EventSigProgress, which raises it again as a second event. Helper methods map the signing
 * certificate's subject, validity dates, timestamp, signature level and qualification flags.
 * Failures are logged and recorded in the model instead of being thrown to the caller.
 */
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Signing.Enums.PDFVerifier;
using RENBERA.Signing.Tools;
using RENBERA.Signing.Tools.CertTypeDetector;
using RENBERA.Signing.Validation.Pades;
using RENBERA.Signing.Validation.Pades.VO;
using nsoftware.SecureBlackbox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.ValidateSigns
{
    public class ValidateFilesWithSigns
    {
        #region public

        /// <summary>
        /// Start progress (before file validation)
        /// </summary>
        public event EventHandler<ProgressEventArgs> EventProgressValidateFileBefore = (sender, e) => { };

        /// <summary>
        /// Progress (before signature validation)
        /// </summary>
        public event EventHandler<ProgressSigEventArgs> EventProgressValidateSigBefore = (sender, e) => { };
        #endregion public

        /// <summary>
        /// Read only after each file in Run and never cleared, so once it is set, any later Run on
        /// the same instance stops after its first file.
        /// </summary>
        private bool _cancel;

        public ValidateFilesWithSigns()
        { }
        public void CancelRun()
        {
            _cancel = true;
        }

        public List<ValidateFileData_Model> Run(string[] filesForValidation)
        {
            List<ValidateFileData_Model> ret = new List<ValidateFileData_Model>();
            foreach (var fileForValidation in filesForValidation)
            {
                // Raised before the file is validated, so subscribers see the path now being
                // processed. Both events start as empty delegates, so raising them with no
                // subscribers does not throw.
                EventProgressValidateFileBefore(this, new ProgressEventArgs(fileForValidation)); //progress event

                ValidateFileData_Model result = ValidateFile(fileForValidation);

                GC.Collect();
                ret.Add(result);
                // Cancellation is checked only after the current result has been added. A
                // cancelled run still returns the file that was in progress along with all earlier
                // ones, and a validation already under way is never interrupted.
                if (_cancel)
                    break;
            }

            return ret;
        }

        ValidateFileData_Model ValidateFileFake(string filePath)
        {
            ValidateFileData_Model ret = new ValidateFileData_Model();
            ret.FileName = Path.GetFileName(filePath);
            ret.FileType = ValidateFileData_Model.eFileTypes.PDF;
            
            return ret;
        }

        ValidateFileData_Model ValidateFile(string filePath)
        {
            // A null or empty path gives an empty model with no file name and no signatures.
            if (string.IsNullOrEmpty(filePath))
                return new ValidateFileData_Model();

            ValidateFileData_Model res = new ValidateFileData_Model();

            res.FileName = System.IO.Path.GetFileName(filePath);

            res.FileType = DetectFileType(filePath);
            // Success is assumed from the start and is switched to false only by a document
            // timestamp or by the general catch below.
            res.ValidationSuccess = true;

            try
            {
                //validation
                PadesValidatorNewSettings padesVaidatorSettings = new PadesValidatorNewSettings();
                // A new settings object and a new validator are built for every file, so the
                // current global proxy settings are copied again each time.
                GlobalSettings_Mapping.Map(GlobalSettings.GlobalSettings.Current.Get_Proxy(), padesVaidatorSettings.ProxySettings); //map proxy
                var validator = new PadesValidatorNew(padesVaidatorSettings);
                // EventSigProgress is the progress callback, so per-signature progress reaches
                // EventProgressValidateSigBefore during Validate. The results are disposed when
                // this block exits, including on the early return below.
                using (ValidationResults results = validator.Validate(filePath, null, new ValidateSettingsVO(), EventSigProgress))
                {
                    // A file with a document timestamp is reported as unsupported and returns with
                    // no signatures. Any other non-OK state throws, and the general catch turns
                    // that into ValidationSuccess false.
                    if (results.GlobalResultState == ValidationResults.ResultState.HasDocumentTimestamp)
                    {
                        res.ValidationSuccess = false;
                        res.ValidationWithDocumentTimestampNotSupported = true;
                        LogGlobal.Get().LogError("Validation file with document timestamp is not supported");
                        return res;
                    }
                    else if(results.GlobalResultState != ValidationResults.ResultState.OK)
                        throw new NotImplementedException(string.Format("Unknown handling state:{0}", results.GlobalResultState));


                    // If mapping an entry throws, the signatures already added stay in res and the
                    // catch marks the file as failed.
                    foreach (var data in results.ValidResults) //každý podpis
                    {
                        ValidateSignature_Model signature = new ValidateSignature_Model();
                        signature.ValidationResult = data.IsValid ? ValidateSignature_Model.eValidationResult.Valid : ValidateSignature_Model.eValidationResult.Invalid;

                        signature.Pseudonym = IsPseudonym(data);
                        signature.SignatureName = GetSigTitle(data);
                        signature.SignCertRawPem = data.SigningCertNew.Bytes;
                        SigValidFromTo(data, signature);
                        signature.SignatureTime = data.SignedTime;
                        signature.SignatureTimeIsfromPC = data.IsSignedTimeFromPC;
                        signature.HasTSP = data.HasTSP;
                        if (data.HasTSP)
                            signature.TSPCN = data.TSPCertNew.Subject;
                        signature.SignCertSubject = data.SigningCertNew.Subject;
                        // The validation log, the qualified flag and the revocation check all read
                        // only the first chain validation result.
                        signature.ValidationLog = data.CertValidResultsNew[0].ValidationLog;

                        MapTypeCertificate(data, signature);
                        MapTypeSignatureType(data, signature);
                        signature.KeyType = data.SignKeyAlgorithm;
                        signature.KeyTypeSize = data.SignKeyAlgorithmSize;
                        signature.TypeHashDocument = data.SignatureHash;
                        // True when that first result lists a revocation found through either CRL
                        // or OCSP.
                        signature.ClrOrOcspWasRewoked = data.CertValidResultsNew[0].ChainValidityReasons.Any(x => x == ChainValidationReasons.RevokedCert_Clr || x == ChainValidationReasons.RevokedCert_Ocsp);

                        res.Signatures.Add(signature);
                    }
                }

                // A verifier exception with code 26214408 is caught below and returns res
                // unchanged, so the file still counts as successful with the signatures mapped so
                // far.
                return res;
            }
            catch (SecureBlackboxPDFVerifierException ex) when (ex.Code == 26214408)
            {
                //ignore
                return res;
            }
            catch (Exception ex)
            {
                // Any other exception, including the NotImplementedException above, is logged
                // here, and the file is reported as failed.
                LogGlobal.Get().LogError(ex);
                res.ValidationSuccess = false;
                return res;
            }
        }
        
        /// <summary>
        /// Copies the validator's index, total and signing certificate into ProgressSigEventArgs.
        /// </summary>
        void EventSigProgress(PadesValidatorNew.ValidationProgress vp)
        {
            EventProgressValidateSigBefore(this, new ProgressSigEventArgs(vp.index, vp.total, vp.sigCert));
        }

        /// <summary>
        /// The extension check ignores case: "a.PDF" gives PDF, while "a.pdf.bak" or a name with no
        /// extension gives Other. The result only labels the file, and ValidateFile attempts
        /// validation whatever it is.
        /// </summary>
        ValidateFileData_Model.eFileTypes DetectFileType(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            if (ext == ".pdf")
                return ValidateFileData_Model.eFileTypes.PDF;
            return ValidateFileData_Model.eFileTypes.Other;
        }

        bool IsPseudonym(ValidationResultVO data)
        {
            foreach (var item in CertIssuerSubjectDecoder.Decode(data.SigningCertNew.SubjectRDN))
            {
                if (item.Item1 == "2.5.4.65")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first CN attribute, matched without regard to case. For the
        /// parts (O, X), (cn, Y), (CN, Z) it returns Y. With no certificate or no CN it returns an
        /// empty string.
        /// </summary>
        string GetSigTitle(ValidationResultVO data)
        {
            if(data.SigningCertNew != null)
            {
                var subjectParts = CertIssuerSubjectDecoder.Decode(data.SigningCertNew.SubjectRDN);
                if (subjectParts.Any(x => string.Compare(x.Item1, "CN", true) == 0))
                {
                    return subjectParts.First(x => string.Compare(x.Item1, "CN", true) == 0).Item2;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses the certificate's validity strings with the invariant culture. A string with no
        /// zone is taken as UTC, and the result is converted to local time. A string that fails to
        /// parse leaves the matching field unchanged.
        /// </summary>
        void SigValidFromTo(ValidationResultVO data, ValidateSignature_Model outData)
        {
            DateTime valFrom;
            if (DateTime.TryParse(data.SigningCertNew.ValidFrom, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out valFrom))
            {
                outData.SigValidFrom = valFrom;
            }
            DateTime valTill;
            if (DateTime.TryParse(data.SigningCertNew.ValidTo, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out valTill))
            {
                outData.SigValidTo = valTill;
            }
        }

        /// <summary>
        /// Starts from Unknow and overwrites it only for the three known signature types. BaselineT
        /// and BaselineLT both map to PadesT, LTV maps to PadesLT, and any other PAdES level maps
        /// to Pades.
        /// </summary>
        void MapTypeSignatureType(ValidationResultVO item, ValidateSignature_Model outData)
        {
            outData.SignatureType = ValidateSignature_Model.eSignatureType.Unknow;

            //pdf signature
            if (item.SignatureTypeNew == PDFSignatureTypes.pstPAdES)
            {
                //padesT
                if (item.SignatureLevelNew == PAdESSignatureLevels.paslBaselineT || 
                    item.SignatureLevelNew == PAdESSignatureLevels.paslBaselineLT) //not relevant b=lt
                {
                    outData.SignatureType = ValidateSignature_Model.eSignatureType.PadesT;
                }
                //padesLT
                else if (item.SignatureLevelNew == PAdESSignatureLevels.paslLTV)
                {
                    outData.SignatureType = ValidateSignature_Model.eSignatureType.PadesLT;
                }
                //pades
                else
                {
                    outData.SignatureType = ValidateSignature_Model.eSignatureType.Pades;
                }          
            }
            else if (item.SignatureTypeNew == PDFSignatureTypes.pstLegacy)
            {
                outData.SignatureType = ValidateSignature_Model.eSignatureType.PadesLegacy;
            }
            else if (item.SignatureTypeNew == PDFSignatureTypes.pstDocumentTimestamp)
            {
                outData.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
            }
        }

        /// <summary>
        /// The qualified status comes from the validator's first chain result, while every other
        /// flag comes from CertPropertiesDetectorNew analysing the signing certificate by itself.
        /// </summary>
        void MapTypeCertificate(ValidationResultVO item, ValidateSignature_Model outData)
        {
            Certificate cert = item.SigningCertNew;
            CertPropertiesDetectorNew detector = new CertPropertiesDetectorNew();
            detector.Analyze(cert);

            outData.SignCert_Properties.Has_EUQualifyStatus = item.CertValidResultsNew[0].IsQualified; //podle nového validatoru
            outData.SignCert_Properties.Was_DetectByCZAuthority = detector.WasDetectByCZRules; //detekováno podle rules starých
            outData.SignCert_Properties.Has_PublicKeyOnQualifyDevice = detector.Has_PublicKeyOnQualifyDevice;
            outData.SignCert_Properties.Has_QualifySeal = detector.Has_QualifySeal;
            outData.SignCert_Properties.Has_QualifySignature = detector.Has_QualifySignature;
            outData.SignCert_Properties.Has_ZarucenaSeal = detector.Has_ZarucenaSeal;
            outData.SignCert_Properties.Has_ZarucenaSignature = detector.Has_ZarucenaSignature;
        }



        #region eventargs
        /// <summary>
        /// FileName carries the path exactly as it was passed to Run, not only the file name.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public string FileName { get; private set; }
            public ProgressEventArgs(string fileName)
            {
                FileName = fileName;
            }
        }

        public class ProgressSigEventArgs : EventArgs
        {
            public int Index { get; private set; }
            public int Total { get; private set; }
            public Certificate SigCert { get; private set; }

            public ProgressSigEventArgs(int index, int total, Certificate sigCert)
            {
                Index = index;
                Total = total;
                SigCert = sigCert;
            }
        }
        #endregion eventargs
    }
}
