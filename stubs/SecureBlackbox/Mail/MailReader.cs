// Stand-in for SecureBlackbox (not available here): new-API S/MIME e-mail reader and PKCS#7 message verifier
// (nsoftware.SecureBlackbox.MailReader, MessageVerifier), handing on to MimeKit (e-mail, multipart/signed) and
// System.Security.Cryptography.Pkcs (signed data).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using MimeKit;
using MimeKit.Cryptography;

namespace nsoftware.SecureBlackbox
{
    public class MailReaderSignatureValidatedEventArgs : EventArgs
    {
    }

    public class MailReaderErrorEventArgs : EventArgs
    {
    }

    public class MailAttachment
    {
        /// <summary>Dekódovaný obsah přílohy.</summary>
        public byte[] Data { get; internal set; }
    }

    public class MailReader
    {
        /// <summary>Ověřit jen podpis, ne řetězec certifikátů.</summary>
        public bool IgnoreChainValidationErrors { get; set; }
        public List<MailAttachment> Attachments { get; } = new List<MailAttachment>();
        /// <summary>Po úspěšném ověření podpisu zprávy (multipart/signed).</summary>
        public event EventHandler<MailReaderSignatureValidatedEventArgs> OnSignatureValidated;
        /// <summary>Když podpis zprávy nesedí.</summary>
        public event EventHandler<MailReaderErrorEventArgs> OnError;

        public void LoadFromFile(string file)
        {
            MimeMessage message = MimeMessage.Load(file);
            Attachments.Clear();
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                using (var ms = new MemoryStream())
                {
                    part.Content.DecodeTo(ms);
                    Attachments.Add(new MailAttachment { Data = ms.ToArray() });
                }
            }
            if (message.Body is MultipartSigned signed)
            {
                using (var context = new TemporarySecureMimeContext())
                {
                    foreach (IDigitalSignature signature in signed.Verify(context))
                    {
                        try
                        {
                            signature.Verify(IgnoreChainValidationErrors);
                            OnSignatureValidated?.Invoke(this, new MailReaderSignatureValidatedEventArgs());
                        }
                        catch (DigitalSignatureVerifyException)
                        {
                            OnError?.Invoke(this, new MailReaderErrorEventArgs());
                        }
                    }
                }
            }
        }
    }

    public class MessageVerifier
    {
        private SignedCms _cms;

        public byte[] InputBytes { get; set; }
        /// <summary>Podepsaná data k odděleného podpisu.</summary>
        public byte[] DataBytes { get; set; }
        /// <summary>Sem Verify zapíše podepsaný obsah.</summary>
        public string OutputFile { get; set; }
        public SignatureValidities SignatureValidationResult { get; private set; } = SignatureValidities.svtUnknown;
        /// <summary>Čas z časového razítka podpisu (UTC), bez razítka DateTime.MinValue.</summary>
        public DateTime ValidatedSigningTime { get; private set; }
        public Certificate SigningCertificate { get; private set; }

        /// <summary>0 = není podpis PKCS#7, 1 = oddělený podpis, 3 = podpis s obsahem.</summary>
        public int CheckSignatureType()
        {
            try
            {
                var cms = new SignedCms();
                cms.Decode(InputBytes);
                return cms.Detached ? 1 : 3;
            }
            catch (CryptographicException)
            {
                return 0;
            }
        }

        public void VerifyDetached()
        {
            _cms = new SignedCms(new ContentInfo(DataBytes), true);
            Check();
        }

        public void Verify()
        {
            _cms = new SignedCms();
            Check();
            if (!string.IsNullOrEmpty(OutputFile))
                File.WriteAllBytes(OutputFile, _cms.ContentInfo.Content);
        }

        private void Check()
        {
            _cms.Decode(InputBytes);
            SignerInfo signer = _cms.SignerInfos[0];
            SigningCertificate = signer.Certificate == null ? null : new Certificate(signer.Certificate);
            try
            {
                _cms.CheckSignature(true);
                SignatureValidationResult = SignatureValidities.svtValid;
            }
            catch (CryptographicException)
            {
                SignatureValidationResult = SigningCertificate == null ? SignatureValidities.svtSignerNotFound : SignatureValidities.svtCorrupted;
            }
            SignedCms ts = CmsTools.GetTimestamps(signer).FirstOrDefault();
            ValidatedSigningTime = ts != null && Rfc3161TimestampToken.TryDecode(ts.Encode(), out Rfc3161TimestampToken token, out _)
                ? token.TokenInfo.Timestamp.UtcDateTime : DateTime.MinValue;
        }
    }
}
