/*
 * Loads an e-mail file with SecureBlackbox's MailReader, takes its first attachment and checks it
 * as a signed message with MessageVerifier. The detected signature type decides between detached
 * and non-detached verification. Validate is the only public entry, and the formatted result stays
 * in a local string.
 */
using nsoftware.SecureBlackbox;

namespace RENBERA.Signing.Testing
{
    public class SMIMEValidate
    {
        public void Validate(string file)
        {
            NextTry(file);
        }


        private void NextTry(string file)
        {
            var vld = new nsoftware.SecureBlackbox.MailReader();
            vld.OnSignatureValidated += MailReader_OnSignatureValidated;
            vld.OnError += MailReader_OnError;
            // Chain validation errors are ignored. The error and signature-validated events are
            // hooked, but their handlers are empty.
            vld.IgnoreChainValidationErrors = true;

            vld.LoadFromFile(file);

            // Attachments[0] throws if the loaded message has no attachments.
            FirstTry(vld.Attachments[0].Data, new byte[2]);
        }

        private void MailReader_OnError(object sender, MailReaderErrorEventArgs e)
        {
        }

        private void MailReader_OnSignatureValidated(object sender, MailReaderSignatureValidatedEventArgs e)
        {
        }

        private void FirstTry(byte[] dataCert, byte[] data)
        {
            nsoftware.SecureBlackbox.MessageVerifier verifier = new nsoftware.SecureBlackbox.MessageVerifier();
            verifier.InputBytes = dataCert;

            // The detected type picks the mode. Types 1 and 2 take the detached path with separate
            // DataBytes; any other value verifies InputBytes on its own and writes the output to
            // OutputFile.
            int res = verifier.CheckSignatureType();

            switch (res)
            {
                case 1:
                case 2:
                    verifier.DataBytes = data;
                    verifier.VerifyDetached();
                    break;

                default:
                    verifier.OutputFile = @"d:\ProjektyVSRepos\EmailSMimeCreator2\EmailSMimeCreator\bin\Debug\files\signemail.eml.txt";
                    verifier.Verify();
                    break;
            }

            // Signature result, signing time and signing-certificate subject are read after
            // whichever verify call ran.
            var b = $"Validation result: {verifier.SignatureValidationResult}\nSigning time: { verifier.ValidatedSigningTime}\nTSA certificate: {verifier.SigningCertificate.SubjectRDN}";
        }

        private void eh()
        {

        }
    }
}
