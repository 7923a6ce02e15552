/*
 * Diagnostic helpers around SecureBlackbox PDF signatures. They pull the signer certificate, or
 * the signed CMS message as hex, out of a signature chosen by index, and they validate a
 * certificate with CRL and OCSP checks while tracing the outcome. GetCert and CertValidator first
 * run InitSB, which re-registers the PDF public-key security handler and the HTTP and LDAP
 * retriever factories. GetSignatureASN1 opens its document without calling InitSB.
 */
using RENBERA.Shared.Helpers;
using nsoftware.SecureBlackbox;
using System;
using System.Diagnostics;
using System.IO;

namespace RENBERA.Signing.Testing
{
    public static class PDFSignatureHelper
    {
        public static SBX509.TElX509Certificate GetCert(string filename, int signature)
        {           
            InitSB();
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // accepts a System.IO.Stream as its input
                using (var document = new SBPDF.TElPDFDocument())
                {
                    document.Open(fs);

                    // Valid indexes run from 0 to SignatureCount-1. An index equal to or above the
                    // count throws; for example, two signatures with signature 2 throws.
                    if (document.SignatureCount <= signature)
                        throw new Exception("Out of signature");

                    // The cast throws InvalidCastException if the signature's handler is not the
                    // PAdES advanced handler.
                    var cert = ((SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)document.get_Signatures(signature).Handler).GetSignerCertificate();
                    // CertHelper.CreateCopy runs while the document is still open, before the
                    // using blocks dispose the document and the stream.
                    return RENBERA.Signing.Tools.CertHelper.CreateCopy(cert);
                }
            }
        }

        public static string GetSignatureASN1(string fileName, int sigIndex, bool lastIndex)
        {
            using (SBPDF.TElPDFDocument document = new SBPDF.TElPDFDocument())
            {
                // ReadWrite access needs a writable file even though the method only reads.
                // FileShare.Read still lets other readers open the file.
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 32000, FileOptions.RandomAccess))
                {
                    // set decryption mode to partial (i.e. do not raise exceptions when a document is partially encrypted)
                    document.DecryptionMode = 2;
                    document.Open(fileStream);

                    // lastIndex wins whenever there is at least one signature, so three signatures
                    // give index 2 whatever sigIndex is. Otherwise sigIndex must be below the
                    // count. With no signatures and a non-negative sigIndex, both branches fail
                    // and the method throws.
                    int sigIdx = -1;
                    if (lastIndex && document.SignatureCount > 0)
                        sigIdx = document.SignatureCount - 1;
                    else if (document.SignatureCount > sigIndex)
                        sigIdx = sigIndex;
                    else
                        throw new Exception("Out of signature");

                    // get the signature from the document
                    SBPDF.TElPDFSignature signature = document.get_Signatures(sigIdx);


                    using (MemoryStream stream = new MemoryStream())
                    {
                        var handler = (SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)signature.Handler;

                        // Only a CMS with at most one signature goes on. More than one throws an
                        // exception with an empty message.
                        if(handler.CMS.SignatureCount > 1)
                            throw new Exception("");

                        handler.CMS.get_Signatures(0).GetSignedCMSMessage().Save(stream);
                        // The saved CMS bytes are returned as hex text through ToHex.
                        return stream.ToArray().ToHex();
                    }
                }
            }
        }

        /// <summary>
        /// Runs at the start of every GetCert and CertValidator call. It unregisters and then
        /// registers the public-key handler, initializes the PDF, PDF security and PAdES units, and
        /// registers factories that fetch CRLs, OCSP responses and certificates over HTTP and LDAP.
        /// </summary>
        private static void InitSB()
        {
            SBPDF.__Global.UnregisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);
            SBPDF.__Global.RegisterSecurityHandler(SBPDFSecurity.TElPDFPublicKeySecurityHandler.MetaClass.Instance);

            SBPDF.__Global.Initialize();
            SBPDFSecurity.__Global.Initialize();
            SBPAdES.__Global.Initialize();
            SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory();
            SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory();
            SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory();
            SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory();
            SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory();
        }


        public static void CertValidator(SBX509.TElX509Certificate cert)
        {
            InitSB();
            var certValidator = new SBCertValidator.TElX509CertificateValidator();
            // Both revocation checks are on. Windows certificate stores are loaded with system
            // trust kept, so chain building can use the machine's trusted roots.
            certValidator.CheckCRL = true;
            certValidator.CheckOCSP = true;           
            certValidator.InitializeWinStorages();
            certValidator.IgnoreSystemTrust = false;
            

            // These starting values are overwritten by Validate through the ref parameters.
            SBX509.TSBCertificateValidity certValidity = 0;
            int certValidationFlags = -1;
            certValidator.Validate(
                cert,
                ref certValidity,
                ref certValidationFlags);

            // The outcome goes only to Trace, with the validator's internal log, and nothing is
            // returned to the caller.
            System.Diagnostics.Trace.WriteLine(certValidator.InternalLogger.Log.Text);
            System.Diagnostics.Trace.WriteLine($"certValidity: {certValidity},  reason: {certValidationFlags}");
        }
    }
}
