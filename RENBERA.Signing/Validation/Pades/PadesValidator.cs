using RENBERA.Shared.Helpers;
using RENBERA.Signing.Enums;
using RENBERA.Signing.Tools;
using RENBERA.Signing.Validation.Pades.VO;
using System;
using System.Collections.Generic;
using System.IO;

using SBCertValidator;

namespace RENBERA.Signing.Validation.Pades
{
	/// <summary>
	/// Validates every signature of a PDF through SBPDF/SBPAdES handlers. It returns one result per
	/// signature, in the order of padesDoc.Signatures.
	/// </summary>
	public class PadesValidator
	{
		/// <summary>
		/// Signature verification.
		/// </summary>
		/// <param name="pdfFileName">PDF (PAdES) file.</param>
		/// <param name="detatchContent_fileName">The contents of the container, if the container is DETATCH.</param>
		/// <param name="settings">Validation settings.</param>
		/// <returns></returns>
		public ValidationResultVO[] Validate(string pdfFileName, string detatchContent_fileName, ValidateSettingsVO settings)
		{
			using (var pdfData = FileHelper.Get_FileReadOnlyStream(pdfFileName))
			{
				FileStream detatch_data = null;

				// Read detatch file
				if (!string.IsNullOrEmpty(detatchContent_fileName))
					detatch_data = FileHelper.Get_FileReadOnlyStream(detatchContent_fileName);

				// finally disposes the optional stream even when validation throws. pdfData is
				// closed by the outer using.
				try
				{
					return Validate(pdfData, detatch_data, settings);
				}
				finally
				{
					detatch_data?.Dispose();
				}
			}
		}
		
		/// <summary>
		/// Signature verification.
		/// </summary>
		/// <param name="padesData">PAdES data.</param>
		/// <param name="detatchContent">The contents of the container, if the container is DETATCH.</param>
		/// <param name="settings"></param>
		public ValidationResultVO[] Validate(Stream padesData, Stream detatchContent, ValidateSettingsVO settings)
		{
			// Initialize SB
			InitSB();

			var validation_result_VOs = new List<ValidationResultVO>();

			using (var padesDoc = new SBPDF.TElPDFDocument())
			{
				padesDoc.Open(padesData);

				// Loop all signatures.
				for (int i = 0; i < padesDoc.SignatureCount; i++)
				{
					var pkcs7_PDF_sign = padesDoc.Signatures[i];
					
					// Validate PDF sign data
					var validationResult = new ValidationResultVO();
					// A new list for each signature keeps chain results from mixing between
					// signatures.
					var certValidResults = new List<CertValidResultVO>();
					
					// Every signature handler is assumed to be the PAdES advanced handler. Any
					// other type throws InvalidCastException here.
					var handler = (SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)pkcs7_PDF_sign.Handler;

					// Both events are raised during pkcs7_PDF_sign.Validate, so they are attached
					// first.
					Set_OnCertValidatorFinished(handler, settings, certValidResults);
					
					// here is the signature validation time based on timemark
					Set_OnCertValidatorPrepared(handler, settings);

					// He is needed only in order to load internal data into the object.
					handler.GetSignerCertificate();

					handler.ForceCompleteChainValidation = true;

					handler.DeepValidation = true;
					handler.AutoCollectRevocationInfo = true;

					// Dictates whether IsValid and MatchDigest properties of signature or certification validating object will be set to True or False if timestamp's IsValid or MatchDigest is False. Default value of the property is False.
					handler.IgnoreTimestampFailure = true;
					validationResult.IsValid = pkcs7_PDF_sign.Validate();

					validationResult.SigningCert = CertHelper.CreateCopy(handler.GetSignerCertificate());

					// Error data from the result of substituting a chain of certificates.
					validationResult.CertValidResults = certValidResults.ToArray();

					validation_result_VOs.Add(validationResult);
				}
			}

			return validation_result_VOs.ToArray();
		}

		void InitSB()
		{
			// InitSB runs on every Validate call. The handler is unregistered first so that
			// repeated calls do not register it again on top of the earlier one.
			SBPDF.__Global.UnregisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);
			SBPDF.__Global.RegisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);

			SBPDF.__Global.Initialize();
			SBPDFSecurity.__Global.Initialize();
			SBPAdES.__Global.Initialize();
			// These retriever factories let the validator download CRLs, OCSP replies and issuer
			// certificates over HTTP and LDAP for CheckCRL and CheckOCSP.
			SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
			SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory();
			SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
			SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();
			SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory();
		}

		DateTime Get_ValidationMoment(SBPAdES.TElPDFAdvancedPublicKeySecurityHandler handler)
		{
			// Only the first timestamp counts. Without one, the chain is judged at the current UTC
			// time, so a certificate that has expired since signing fails.
			if (handler.TimestampCount > 0)
				return handler.Timestamps[0].Time;
			else
				return DateTime.UtcNow;
		}

		/// <summary>
		/// Called once per certificate the validator finishes. Entries go into the list that
		/// belongs to the current signature's result.
		/// </summary>
		void Set_OnCertValidatorFinished(SBPAdES.TElPDFAdvancedPublicKeySecurityHandler handler, ValidateSettingsVO settings, List<CertValidResultVO> certValidResults)
		{
			handler.OnCertValidatorFinished += new SBPAdES.TSBPDFCertValidatorFinishedEvent(
				(object Sender, SBCertValidator.TElX509CertificateValidator CertValidator, SBX509.TElX509Certificate Cert, SBX509.TSBCertificateValidity Validity, int Reason) =>
				{
					var certCopy = CertHelper.CreateCopy(Cert);
					var certValidResult = new CertValidResultVO();
					certValidResult.ValidationLog = CertValidator.InternalLogger.Log.Text;
					certValidResult.Validity      = Validity;
					certValidResult.ReasonCode    = Reason;
					certValidResult.Reasons       = EnumHelper.GetReasons<RENBERA.Signing.Enums.TElX509CertificateValidator.ValidationReasons>(Reason);
					certValidResult.CertSubject   = certCopy.SubjectName;
					certValidResult.CertSubjectRDN = certCopy.SubjectRDN;

					certValidResults.Add(certValidResult);
				}
			);
		}

		void Set_OnCertValidatorPrepared(SBPAdES.TElPDFAdvancedPublicKeySecurityHandler handler, ValidateSettingsVO settings)
		{
			handler.OnCertValidatorPrepared += (object Sender, ref SBCertValidator.TElX509CertificateValidator certValidator, SBX509.TElX509Certificate Cert) =>
				{
					// https://www.nsoftware.com/support/qa/qadetails.aspx?id=764&productversion=16
					certValidator.InitializeWinStorages();

					///Enables or disables OS storage of trusted roots for certificates/CRLs validation.
					///
					///Default value: True
					///
					///The property specifies whether OCSP/CRL revocation status checking will verify the signer's certificate all the way through the Windows root, or if validation will end at the first trusted certificate. For certification, it is generally safe to trust certificates that appear in the Windows certificate store.
					certValidator.IgnoreSystemTrust = false;

					// Should the certificate validation class check CRL for certificates.
					// ## Warning! If you are using the process instead of the thread, then CheckCRL = false
					// SB don't work.
					certValidator.CheckCRL = true;

					// Should the certificate validation class use OCSP for certificate validation.
					// ## Warning! If you are using the process instead of the thread, then CheckCRL = false
					// SB don't work.
					certValidator.CheckOCSP = true;

					// The property specifies the mandatory revocation status checking and the timestamp validity will be verified if this property is set to True, and the library will fail if it cannot check status or verify validity.
					// If the property is set to False, a certificate with unknown status will be considered trusted or untrusted, depending on the TreatCRLErrorsAsFatal, TreatOCSPErrorsAsFatal, TreatCRLErrorsAsCertStatusUnknown and TreatOCSPErrorsAsCertStatusUnknown properties settings. Timestamp validity verification error is ignored.
					certValidator.MandatoryCRLCheck = false;
					certValidator.MandatoryOCSPCheck = false;


					// The property specifies the preferences used when checking the certification status.
					// If CRL or OCSP checking is enabled, the CRL/OCSP validation result will also depend on this property.
					// Depending on the most likely current VPN connection status, it is necessary to set either OCSP or CRL checking preference.
					certValidator.RevocationCheckPreference = TSBX509RevocationCheckPreference.rcpPreferOCSP;

					// The property specifies whether certificate chain verification checks revocation information for all the certificates, including (self-signed) roots, or if validation will end at the first trust anchor.
					certValidator.ForceRevocationCheckForRoot = false;

					// The property specifies whether a CRL should be looked up with LDAP, if it isn't present at the distribution point's LDAP address.
					certValidator.LookupCRLByNameIfDPNotPresent = true;

					// Sender is the handler this lambda was attached to, so the cast holds.
					var pdfHandler = (SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)Sender;
					// Set on every prepared validator, so each chain of this signature is judged
					// at the same moment.
					pdfHandler.ValidationMoment = Get_ValidationMoment(pdfHandler);

					// Add trusted certificates from the store specified by the TrustedCertStorages property.
					certValidator.AddTrustedCertificates(settings.TrustedCerts);
				};
		}
	}
}
