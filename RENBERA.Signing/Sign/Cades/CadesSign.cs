/*
 * Creates CAdES signatures, adds further signatures to existing ones, and embeds revocation data
 * into signatures that already exist, using the SecureBlackbox library. Static maps, filled once
 * by the static constructor, turn the settings' hash algorithm and signature level into library
 * values, and Sign and AddAnother_Sign apply them to a CAdESSigner. AddRevocationData opens a
 * signed CMS message and runs a signature processor on each signature. The processor's events hook
 * every certificate validator it prepares to the OCSP/CRL options in the settings and to logging
 * handlers. Messages go to the injected IBaseLog and to Trace, and chain details for certificates
 * that fail validation also go to ICertValidationLog.
 */
using nsoftware.SecureBlackbox;
using SBCAdES;
using SBCMS;
using SBCRL;
using SBCRLStorage;
using SBCertRetriever;
using SBCertValidator;
using SBHTTPCertRetriever;
using SBHTTPCRL;
using SBHTTPOCSPClient;
using SBOCSPClient;
using SBPKICommon;
using SBX509;
using SBX509Ext;
using System;
using System.Diagnostics;
using System.IO;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Cades.Settings;

namespace RENBERA.Signing.Sign.Cades
{
    public class CadesSign
    {
        /// <summary>
        /// Read by the signer and validator setup: hash algorithm, level, TSP, proxy and OCSP/CRL
        /// options all come from here at call time, so changes to this object affect the next call.
        /// </summary>
        CadesSettings _settings;
        IBaseLog _log;
        /// <summary>
        /// Receives the validator's chain log text, keyed by certificate subject, and only for
        /// certificates whose validity is not cvOk.
        /// </summary>
        ICertValidationLog _certValidationLog;

        public Byte[] LastTSPResponse { get; private set; } = null;

        #region Maps 
        /// <summary>
        /// Maps each eHashAlgorithm to the algorithm name string assigned to
        /// NewSignature.HashAlgorithm, for example SHA256 to "SHA256".
        /// </summary>
        public static readonly Shared.Helpers.TypeMapper<CadesSettings.eHashAlgorithm, string> _HashAlgorithmMap
            = new Shared.Helpers.TypeMapper<CadesSettings.eHashAlgorithm, string>();
        /// <summary>
        /// Define how will be hash value digested (using with TSP)
        /// </summary>
        public static readonly Shared.Helpers.TypeMapperOneWay<CadesSettings.eHashAlgorithm, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm> _HashAlgorithmTspDigestMap
            = new Shared.Helpers.TypeMapperOneWay<CadesSettings.eHashAlgorithm, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm>();
        /// <summary>
        /// Maps each CadesType to the library level of the same name (23 pairs, Unknown included),
        /// and the result is assigned to NewSignature.Level.
        /// </summary>
        public static readonly Shared.Helpers.TypeMapper<CadesType, AdESSignatureLevels> _CAdESLevelMap
            = new Shared.Helpers.TypeMapper<CadesType, AdESSignatureLevels>();

        /// <summary>
        /// Runs once before the first use of the type, so the three maps are filled before any
        /// Sign, AddAnother_Sign or constructor call reads them.
        /// </summary>
        static CadesSign()
        {
            Init_HashAlgorithm();
            Init_HashAlgorithmDigestTsp();
            Init_CAdESLevel();
        }

        private static void Init_HashAlgorithm()
        {
            _HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA1, "SHA1");
            _HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA256, "SHA256");
            _HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA384, "SHA384");
            _HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA512, "SHA512");
        }

        private static void Init_HashAlgorithmDigestTsp()
        {
            _HashAlgorithmTspDigestMap.Add(CadesSettings.eHashAlgorithm.SHA1, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm.SHA1);
            _HashAlgorithmTspDigestMap.Add(CadesSettings.eHashAlgorithm.SHA256, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm.SHA256);
            _HashAlgorithmTspDigestMap.Add(CadesSettings.eHashAlgorithm.SHA384, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm.SHA384);
            _HashAlgorithmTspDigestMap.Add(CadesSettings.eHashAlgorithm.SHA512, Tools.NewAPI.TSPServerCommon.eDigestHashAlgorithm.SHA512);
        }

        private static void Init_CAdESLevel()
        {
            _CAdESLevelMap.Add(CadesType.A, AdESSignatureLevels.aslA);
            _CAdESLevelMap.Add(CadesType.BaselineB, AdESSignatureLevels.aslBaselineB);
            _CAdESLevelMap.Add(CadesType.BaselineLT, AdESSignatureLevels.aslBaselineLT);
            _CAdESLevelMap.Add(CadesType.BaselineLTA, AdESSignatureLevels.aslBaselineLTA);
            _CAdESLevelMap.Add(CadesType.BaselineT, AdESSignatureLevels.aslBaselineT);
            _CAdESLevelMap.Add(CadesType.BES, AdESSignatureLevels.aslBES);
            _CAdESLevelMap.Add(CadesType.C, AdESSignatureLevels.aslC);
            _CAdESLevelMap.Add(CadesType.EPES, AdESSignatureLevels.aslEPES);
            _CAdESLevelMap.Add(CadesType.ExtendedA, AdESSignatureLevels.aslExtendedA);
            _CAdESLevelMap.Add(CadesType.ExtendedBES, AdESSignatureLevels.aslExtendedBES);
            _CAdESLevelMap.Add(CadesType.ExtendedC, AdESSignatureLevels.aslExtendedC);
            _CAdESLevelMap.Add(CadesType.ExtendedEPES, AdESSignatureLevels.aslExtendedEPES);
            _CAdESLevelMap.Add(CadesType.ExtendedT, AdESSignatureLevels.aslExtendedT);
            _CAdESLevelMap.Add(CadesType.ExtendedXLType1, AdESSignatureLevels.aslExtendedXLType1);
            _CAdESLevelMap.Add(CadesType.ExtendedXLType2, AdESSignatureLevels.aslExtendedXLType2);
            _CAdESLevelMap.Add(CadesType.ExtendedXType1, AdESSignatureLevels.aslExtendedXType1);
            _CAdESLevelMap.Add(CadesType.ExtendedXType2, AdESSignatureLevels.aslExtendedXType2);
            _CAdESLevelMap.Add(CadesType.T, AdESSignatureLevels.aslT);
            _CAdESLevelMap.Add(CadesType.Unknown, AdESSignatureLevels.aslUnknown);
            _CAdESLevelMap.Add(CadesType.XLType1, AdESSignatureLevels.aslXLType1);
            _CAdESLevelMap.Add(CadesType.XLType2, AdESSignatureLevels.aslXLType2);
            _CAdESLevelMap.Add(CadesType.XType1, AdESSignatureLevels.aslXType1);
            _CAdESLevelMap.Add(CadesType.XType2, AdESSignatureLevels.aslXType2);
        }

        #endregion

        /// <summary>
        /// Null logs are replaced with the null-object defaults, so every handler can call _log and
        /// _certValidationLog without null checks.
        /// </summary>
        public CadesSign(CadesSettings settings, IBaseLog log, ICertValidationLog certValidLog)
        {
            _log = log ?? BaseLog_Null.Default;
            _certValidationLog = certValidLog ?? CertValidationLog_Null.Default;
            _settings = settings;
        }

        public void Test(Stream input)
        {
            var proc = new TElCAdESSignatureProcessor();

            var msg = new TElSignedCMSMessage() { UseImplicitContent = true };
            msg.Open(input, Stream.Null, 0, 0);
        }

        /// <summary>
        /// Reports whether the stream opens as a signed CMS message with implicit content, with no
        /// data stream supplied. Any exception thrown while opening, whatever its cause, yields
        /// false instead of propagating.
        /// </summary>
        public static bool IsCAdESFormat(Stream input)
        {
            try
            {
                var proc = new TElCAdESSignatureProcessor();

                var msg = new TElSignedCMSMessage() { UseImplicitContent = true };
                msg.Open(input, Stream.Null, 0, 0);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Compatibility errors for last updated signature
        /// </summary>
        [Flags]
        enum CompatibilityErrors
        {
            Unknown = 1,
            NoMessageDigest = 2,
            NoContentType = 4,
            NoSigningCertificate = 8,
            NoSignaturePolicy = 16,
            NoSignatureTimestamp = 32,
            NoCertificateReferences = 64,
            NoRevocationReferences = 128,
            NoCertificateValues = 256,
            NoRevocationValues = 512,
            NoTimestampedValidationData = 1024,
            NoArchivalTimestamp = 2048,
            UnexpectedValidationElements = 4096,
            MissingValidationElements = 8192,
            InvalidATSHashIndex = 16384
        }

        /// <summary>
        /// Opens the CAdES with sourceData as its content (for detached signatures) and embeds
        /// validation data into each signature, or only the last one when updateOnlyLast is true.
        /// The updated message is written to dest only after every selected signature succeeds. A
        /// failure throws before anything is saved.
        /// </summary>
        public void AddRevocationData(Stream sourceCAdES, Stream sourceData, Stream dest, bool updateOnlyLast = false)
        {
            var msg = new TElSignedCMSMessage();
            msg.UseImplicitContent = true;
            
            msg.Open(sourceCAdES, sourceData, 0, 0);

            int i = 0;
            // With three signatures and updateOnlyLast set, i starts at 2, so only the most
            // recently added signature is updated.
            if (updateOnlyLast)
                i = msg.SignatureCount - 1;
            while (i < msg.SignatureCount)
            {
                // A new processor per signature, disposed at the end of each pass. Handlers
                // attached here therefore apply only to that signature's validation.
                using (var proc = new TElCAdESSignatureProcessor(msg.get_Signatures(i)))
                {
                    try
                    {
                        // Partial validation info is allowed, and revocation checking, deep
                        // countersignature and timestamp validation, and forced complete chains
                        // are all off, so that gathering data does not fail on a signature that
                        // cannot be fully verified.
                        proc.AllowPartialValidationInfo = true;
                        proc.IgnoreChainValidationErrors = true;  // We need only validation info, not verify if document was changed.
                        proc.PerformRevocationCheck = false;
                        proc.DeepCountersignatureValidation = false;
                        proc.DeepTimestampValidation = false;
                        proc.ForceCompleteChainValidation = false;

                        proc.OnCertValidatorPrepared += Processor_OnCertValidatorPrepared;
                        proc.OnCertValidatorFinished += CadesHandler_OnCertValidatorFinished;
                        proc.OnSignatureValidationResult += Processor_OnSignatureValidationResult;
                        proc.OnTimestampValidationResult += Processor_OnTimestampValidationResult;
                        proc.OnSignatureValidationStart += Processor_OnSignatureValidationStart;
                        // Triggers chain building. Each validator the processor prepares passes
                        // through Processor_OnCertValidatorPrepared, and the results come back
                        // through the handlers above.
                        proc.UpdateValidationInformation();

                        Trace.WriteLine("Compat Errors: " + Helper_GetCompatibilityErrors(proc.CompatibilityErrors));
                    }
                    catch (Exception ex)
                    {
                        // The exception message names the failing signature index and the
                        // processor's compatibility flags, and keeps the library exception as the
                        // inner exception.
                        throw new Exception($"Fail add revocation data into signature index \"{i}\". CompatibilityErrors: {Helper_GetCompatibilityErrors(proc.CompatibilityErrors)}", ex);
                    }
                }
                i++;
            }

            msg.Save(dest);
            msg.Close();
        }

        private void Processor_OnSignatureValidationStart(object Sender, TElCMSSignature Signature, TSBCAdESSignatureType SignatureType, bool LastSigInList, ref bool ValidateSignature)
        {
        }

        /// <summary>
        /// Logs only failed timestamps. The subject and validator results are taken from the
        /// timestamp's first signature when one exists. Otherwise the defaults set below are
        /// logged: the "uknown" text, casvUnknown and cvInvalid.
        /// </summary>
        private void Processor_OnTimestampValidationResult(object Sender, TElCMSTimestamp Timestamp, bool LastTimestampInList, bool SignatureValid, TSBCertificateValidity ChainValidity, int ChainReason)
        {
            if (!SignatureValid)
            {
                var subjectStr = "uknown";
                var valResult = TSBCMSAdvancedSignatureValidity.casvUnknown;
                TSBCertificateValidity valValidity = TSBCertificateValidity.cvInvalid;

                if (Timestamp.SignatureCount > 0)
                {
                    var sign = Timestamp.get_Signatures(0);
                    if (sign != null)
                    {
                        var cert = sign.FindSigningCertificate();
                        if (cert != null)
                        {
                            subjectStr = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(cert.SubjectName);
                        }

                        valResult = sign.LastValidationResult;
                        valValidity = sign.LastValidatorValidity;
                    }
                }

                var message = $"Fail validation subject \"{subjectStr}\", validator validity:\"{valValidity}\", " +
                          $"validator result: \"{valResult}\"";
                System.Diagnostics.Trace.WriteLine(message);
                _log.Log(nameof(Processor_OnTimestampValidationResult), message);
            }
        }

        /// <summary>
        /// Logs only failed signatures. The signing certificate is looked up only when the
        /// signature carries at least one certificate ID, and the subject text stays at its default
        /// when no certificate is found.
        /// </summary>
        private void Processor_OnSignatureValidationResult(object Sender, TElCMSSignature Signature, TSBCAdESSignatureType SignatureType, bool LastSigInList, bool SignatureValid, TSBCertificateValidity ChainValidity, int ChainReason)
        {
            if (!SignatureValid)
            {
                var subjectStr = "uknown";
                if (Signature.SigningCertificate.CertIDCount>0)
                {
                    var cert = Signature.FindSigningCertificate();
                    if (cert!=null)
                    {
                        subjectStr = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(cert.SubjectName);
                    }
                }

                var message = $"Fail validation subject \"{subjectStr}\", validator validity:\"{Signature.LastValidatorValidity}\", " +
                          $"validator result: \"{Signature.LastValidationResult}\"";
                System.Diagnostics.Trace.WriteLine(message);
                _log.Log(nameof(Processor_OnSignatureValidationResult), message);
            }
        }
        /// <summary>
        /// Called for each validator the processor creates. It enables the Windows and system trust
        /// stores, takes the OCSP/CRL check, mandatory-check and preference flags from the
        /// settings, and attaches the logging and retriever handlers below.
        /// </summary>
        private void Processor_OnCertValidatorPrepared(object Sender, ref TElX509CertificateValidator CertValidator, TElX509Certificate Cert)
        {
            CertValidator.InitializeWinStorages();
            CertValidator.IgnoreSystemTrust = false;
            CertValidator.ForceCompleteChainValidationForTrusted = false;
            CertValidator.UseSystemStorages = true;
            CertValidator.IgnoreSSLKeyUsage = true;
            CertValidator.LookupCRLByNameIfDPNotPresent = true;
            CertValidator.PromoteLongOCSPResponses = true;
            CertValidator.CheckOCSP = _settings.OcspCrlSettings.Check_OCSP;
            CertValidator.CheckCRL = _settings.OcspCrlSettings.Check_CRL;
            CertValidator.IgnoreBadOCSPChains = true;
            CertValidator.MandatoryRevocationCheck = _settings.OcspCrlSettings.Mandatory_RevocationCheck;
            CertValidator.MandatoryOCSPCheck = _settings.OcspCrlSettings.Mandatory_OCSPCheck;
            CertValidator.MandatoryCRLCheck = _settings.OcspCrlSettings.Mandatory_CRLCheck;
            CertValidator.RevocationCheckPreference = _settings.OcspCrlSettings.RevocationCheckPreference;

            CertValidator.OnBeforeCRLRetrieverUse += CertValidator_OnBeforeCRLRetrieverUse;
            CertValidator.OnBeforeOCSPClientUse += CertValidator_OnBeforeOCSPClientUse;
            CertValidator.OnBeforeCertificateRetrieverUse += CertValidator_OnBeforeCertificateRetrieverUse;
            CertValidator.OnCRLError += CertValidator_OnCRLError;
            CertValidator.OnOCSPError += CertValidator_OnOCSPError;
            CertValidator.OnCRLNeeded += CertValidator_OnCRLNeeded;
            CertValidator.OnCRLRetrieved += CertValidator_OnCRLRetrieved;
            CertValidator.OnAfterCRLUse += CertValidator_OnAfterCRLUse;
            CertValidator.OnAfterOCSPResponseUse += CertValidator_OnAfterOCSPResponseUse;
            CertValidator.OnBeforeCertificateValidation += CertValidator_OnBeforeCertificateValidation;
            CertValidator.OnAfterCertificateValidation += CertValidator_OnAfterCertificateValidation;
            
            // A fresh logger per validator. CadesHandler_OnCertValidatorFinished later reads its
            // text to record the chain details for that validator.
            CertValidator.Logger = new TElX509CertificateValidatorLogger();
        }
        private void CertValidator_OnAfterOCSPResponseUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response)
        {
            Log("Successfully used OCSP response for certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / "
                + Certificate.IssuerRDN.SaveToDNString());
        }

        private void CertValidator_OnAfterCRLUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElAbstractCRL CRL)
        {
            Log("Successfully used CRL for certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / "
                + Certificate.IssuerRDN.SaveToDNString());
        }

        private void CertValidator_OnCRLRetrieved(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, TElAbstractCRL CRL)
        {
            Log("Retrieved CRL for certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / "
                + Certificate.IssuerRDN.SaveToDNString() + ", location: " + Location);
        }

        private void CertValidator_OnCRLNeeded(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs)
        {
            Log("CRL needed for certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / " + Certificate.IssuerRDN.SaveToDNString());
        }

      

        private void CertValidator_OnAfterCertificateValidation(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate,ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue)
        {
            Log("Certificate validation completed for certificate: " + Certificate.SubjectRDN.SaveToDNString() + " / "
                + Certificate.IssuerRDN.SaveToDNString() + ". Validity: " + Validity.ToString() + ", Reason: " + Reason.ToString());
        }

        private void CertValidator_OnBeforeCertificateValidation(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate)
        {
            Log("Starting certificate validation: " + Certificate.SubjectRDN.SaveToDNString() + " / "
                + Certificate.IssuerRDN.SaveToDNString());
        }

        /// <summary>
        /// CallerMemberName fills methodName with the calling handler's name, so each entry is
        /// labelled by the event that produced it. The same text goes to _log and to Trace.
        /// </summary>
        private void Log(string message, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            _log.Log(methodName, message);
            System.Diagnostics.Trace.WriteLine(message, methodName);
        }

        /// <summary>
        /// Builds a log line from the failing OCSP location, the certificate's issuer string, the
        /// numeric error code and the text that Helper_SBCodeTexts returns for that code from the
        /// OCSP error dictionary.
        /// </summary>
        private void CertValidator_OnOCSPError(object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode)
        {
            string certIssuer = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(Certificate.IssuerName);

            string message = Helpers.Helper_SBCodeTexts.Get(Helpers.Helper_SBCodeTexts._Validator_OCSP_Error_Dic, ErrorCode, "");

            Log($" Location: \"{Location}\", Certificate subject: \"{certIssuer}\", ErrorCode: {ErrorCode}, Message: \"{message}\"");
        }

        /// <summary>
        /// Same as the OCSP error handler, but the code is looked up in the CRL error dictionary.
        /// </summary>
        private void CertValidator_OnCRLError(object Sender, TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode)
        {
            string certIssuer = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(Certificate.IssuerName);

            string message = Helpers.Helper_SBCodeTexts.Get(Helpers.Helper_SBCodeTexts._Validator_CRL_Error_Dic, ErrorCode, "");

            Log($" Location: \"{Location}\", Certificate subject: \"{certIssuer}\", ErrorCode: {ErrorCode}, Message: \"{message}\"");
        }

        /// <summary>
        /// Runs when a validator finishes. The full logger text always goes to Trace, and it goes
        /// to the certificate validation log only when validity is not cvOk. A summary with
        /// validity, reason and subject is then logged.
        /// </summary>
        private void CadesHandler_OnCertValidatorFinished(object sender, TElX509CertificateValidator certValidator, TElX509Certificate cert, TSBCertificateValidity validity, int reason)
        {
            Trace.WriteLine(RENBERA.Signing.Tools.CertValidationHelper.GetLoggerString(certValidator.Logger));

            var certSubject = RENBERA.Signing.Tools.CertHelper.Get_IssuerOrSubjectString(cert.SubjectName);
            if (validity != TSBCertificateValidity.cvOk)
            {
                _certValidationLog.Log(certSubject, RENBERA.Signing.Tools.CertValidationHelper.GetLoggerString(certValidator.Logger));
            }

            Log($"validity \"{validity}\", reason \"{reason}\", cert: \"{certSubject}\"");
        }

        /// <summary>
        /// Signs input into output with cert in one pass. The level and hash algorithm come from
        /// the settings, and a timestamp is added only when TSP is enabled. Chain errors can be
        /// ignored on request, and no revocation check is done while signing. detached decides
        /// whether output carries the content.
        /// </summary>
        public void Sign(Stream input, Stream output, nsoftware.SecureBlackbox.Certificate cert, bool detached, bool ignoreChainValidatioError = false)
        {
            LastTSPResponse = null;

            using (var signer = new nsoftware.SecureBlackbox.CAdESSigner())
            {
                signer.SigningCertificate = cert;
                signer.InputStream = input;
                signer.OutputStream = output;

                // The claimed signing time is the current UTC time in round-trip ISO 8601 form,
                // for example 2024-01-01T10:00:00.0000000Z.
                signer.NewSignature.ClaimedSigningTime = DateTime.UtcNow.ToString("o");


                signer.Config("CmsOptUseGeneralizedTimeFormat=false");


                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap.get_MapByKey(_settings.HashAlgorithm);

                // The notification handler and timestamp server are set up only when a timestamp
                // is requested. The server gets the digest algorithm that matches the signature
                // hash, for example SHA384 with SHA384.
                if (_settings.TSP_Settings.IncludeTSP)
                {
                    signer.OnNotification += Signer_OnNotification;
                    RENBERA.Signing.Sign.Common.TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, (x) => signer.Config(x));

                    signer.TimestampServer = Common.TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings,
                        _HashAlgorithmTspDigestMap.get_MapByKey(_settings.HashAlgorithm));
                }

                Common.ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                signer.IgnoreChainValidationErrors = ignoreChainValidatioError;
                signer.RevocationCheck = CAdESSignerRevocationChecks.crcNone;
                signer.NewSignature.Level = _CAdESLevelMap.get_MapByKey(_settings.CadesType);
                signer.Detached = detached;
                signer.Sign();
            }
        }

        /// <summary>
        /// Adds a signature by cert to an existing CAdES in cadesInput. origInput supplies the
        /// signed content. Chain validation errors are always ignored here. The result is written
        /// to output.
        /// </summary>
        public void AddAnother_Sign(Stream cadesInput, Stream origInput, Stream output, nsoftware.SecureBlackbox.Certificate cert)
        {
            LastTSPResponse = null;

            using (var signer = new nsoftware.SecureBlackbox.CAdESSigner())
            {
                signer.SigningCertificate = cert;
                signer.InputStream = cadesInput;
                signer.DataStream = origInput;
                signer.OutputStream = output;
                
                signer.NewSignature.ClaimedSigningTime = DateTime.UtcNow.ToString("o");

                signer.Config("CmsOptUseGeneralizedTimeFormat=false");

                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap.get_MapByKey(_settings.HashAlgorithm);

                signer.Config("CmsOptInsertContentType=false"); //this flag instructs the application to omit inserting the ContentType attribute into the second and subsequent signatures; this attribute has already been written by the application into the first signature.

                if (_settings.TSP_Settings.IncludeTSP)
                {
                    signer.OnNotification += Signer_OnNotification;
                    RENBERA.Signing.Sign.Common.TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, (x) => signer.Config(x));

                    signer.TimestampServer = Common.TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings,
                        _HashAlgorithmTspDigestMap.get_MapByKey(_settings.HashAlgorithm));
                }

                Common.ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                // Unlike Sign, this value is fixed to true rather than taken from a parameter.
                signer.IgnoreChainValidationErrors = true;
                signer.RevocationCheck = CAdESSignerRevocationChecks.crcNone;
                signer.NewSignature.Level = _CAdESLevelMap.get_MapByKey(_settings.CadesType);

                // Open must run first so that signer.Signatures holds the existing signatures. The
                // new signature's parent is then set to the first one by its entity label.
                signer.Open();
                signer.NewSignature.ParentEntity = signer.Signatures[0].EntityLabel;
                signer.Sign();
                // Close is called with true after Sign so the opened document is completed into
                // the output stream.
                signer.Close(true);
            }

        }

        /// <summary>
        /// Passes each signer event, with its parameter, to the shared TSP event processor. That
        /// processor receives a callback that applies config strings to the signer raising the
        /// event, along with the TSP and proxy settings and the log. The event ID is then traced.
        /// </summary>
        private void Signer_OnNotification(object sender, CAdESSignerNotificationEventArgs e)
        {
            Tools.NewAPI.TSPServerCommon.TSPProcessNotificationEvents(
                e.EventID, e.EventParam,
                (x) => ((CAdESSigner)sender).Config(x), _settings.TSP_Settings, _settings.ProxySettings, _log);
            Trace.WriteLine(e.EventID);
        }

        byte[] DateTimeToAsn(DateTime dt)
        {
            string frm = "yyMMddhhmm";
            var s = dt.ToString(frm); // "151116060000Z";
            byte[] timeRaw = System.Text.Encoding.ASCII.GetBytes(s);

            byte[] bContent = new byte[frm.Length + 2];
            bContent[0] = 0x17;
            bContent[1] = (byte)frm.Length;
            System.Buffer.BlockCopy(timeRaw, 0, bContent, 2, frm.Length);
            return bContent;
        }

        /// <summary>
        /// For HTTP certificate retrievers, turns off the HTTP client's DNS component before the
        /// fetch. Other retriever types are left unchanged. The OCSP and CRL handlers below do the
        /// same for their clients.
        /// </summary>
        private static void CertValidator_OnBeforeCertificateRetrieverUse(object Sender, TElX509Certificate Certificate, TSBGeneralName NameType, string Location, ref TElCustomCertificateRetriever Retriever)
        {
            var x = Retriever as TElHTTPCertificateRetriever;
            if (x != null)
            {
                x.HTTPClient.DNS.Enabled = false;
            }
        }

        private static void CertValidator_OnBeforeOCSPClientUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient OCSPClient)
        {
            var x = OCSPClient as TElHTTPOCSPClient;
            if (x != null)
            {
                x.HTTPClient.DNS.Enabled = false;
            }
        }

        private static void CertValidator_OnBeforeCRLRetrieverUse(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever)
        {
            var x = Retriever as TElHTTPCRLRetriever;
            if (x != null)
            {
                x.HTTPClient.DNS.Enabled = false;
            }
        }

        /// <summary>
        /// Joins the names of the flags found in the integer with ", ", so 34 yields the names for
        /// 2 and 32.
        /// </summary>
        private string Helper_GetCompatibilityErrors(int val)
        {
            return string.Join<CompatibilityErrors>(", ", Shared.Helpers.EnumHelper.GetReasons<CompatibilityErrors>(val));
        }
    }
}
