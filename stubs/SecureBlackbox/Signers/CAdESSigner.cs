// Stand-in for SecureBlackbox (not available here): new-API CAdESSigner - CAdES signatures, detached or enveloping,
// counter-signatures of an opened signature, signature time-stamp and X-L validation values; handing on to SignedCms.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;

namespace nsoftware.SecureBlackbox
{
    public class CAdESSigner : SignerBase<CAdESSignerNotificationEventArgs>
    {
        public class NewSignatureProps
        {
            public string ClaimedSigningTime { get; set; }
            public string HashAlgorithm { get; set; } = "SHA256";
            public AdESSignatureLevels Level { get; set; } = AdESSignatureLevels.aslBaselineB;
            /// <summary>Štítek podpisu, ke kterému se připojí nový podpis jako kontrasignatura.</summary>
            public string ParentEntity { get; set; }
        }

        public class SignatureInfo
        {
            public string EntityLabel { get; internal set; }
        }

        private SignedCms _opened;

        public NewSignatureProps NewSignature { get; } = new NewSignatureProps();
        public bool Detached { get; set; }
        public CAdESSignerRevocationChecks RevocationCheck { get; set; }
        /// <summary>Podepsaná data k odděleným (detached) podpisům otevřeným přes Open().</summary>
        public System.IO.Stream DataStream { get; set; }
        public List<SignatureInfo> Signatures { get; } = new List<SignatureInfo>();

        public CAdESSigner() : base((id, param) => new CAdESSignerNotificationEventArgs(id, param))
        {
        }

        /// <summary>Načte existující CMS ze vstupu (štítky podpisů "S0", "S1", ...).</summary>
        public void Open()
        {
            _opened = CmsTools.Decode(ReadInput(), DataStream == null ? null : ReadInput(DataStream));
            Signatures.Clear();
            for (int i = 0; i < _opened.SignerInfos.Count; i++)
            {
                Signatures.Add(new SignatureInfo { EntityLabel = "S" + i });
            }
        }

        public void Sign()
        {
            CmsSigner signer = CmsTools.CreateSigner(SigningX509(), NewSignature.HashAlgorithm, NewSignature.ClaimedSigningTime);
            try
            {
                if (_opened == null)
                {
                    var cms = new SignedCms(new ContentInfo(ReadInput()), Detached);
                    cms.ComputeSignature(signer);
                    Complete(cms, () => cms.SignerInfos[0]);
                    WriteOutput(cms.Encode());
                }
                else if (string.IsNullOrEmpty(NewSignature.ParentEntity))
                {
                    _opened.ComputeSignature(signer);
                    Complete(_opened, () => _opened.SignerInfos[_opened.SignerInfos.Count - 1]);
                }
                else
                {
                    int parent = Signatures.FindIndex(x => x.EntityLabel == NewSignature.ParentEntity);
                    _opened.SignerInfos[parent].ComputeCounterSignature(signer);
                    Complete(_opened, () => { SignerInfoCollection c = _opened.SignerInfos[parent].CounterSignerInfos; return c[c.Count - 1]; });
                }
            }
            catch (CryptographicException ex)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorCMS, "CAdES signing failed: " + ex.Message, ex);
            }
        }

        /// <summary>Razítko (T a vyšší, je-li TimestampServer) a validační data (úrovně X-L, LT, A).</summary>
        private void Complete(SignedCms cms, Func<SignerInfo> signerInfo)
        {
            if (!string.IsNullOrEmpty(TimestampServer))
            {
                CmsTools.AddSignatureTimestamp(signerInfo(), x => RequestTimestamp(x, false));
            }
            if (CmsTools.HasValidationData(NewSignature.Level))
            {
                CmsTools.AddValidationValues(cms, signerInfo(), IgnoreChainValidationErrors, null);
            }
        }

        public void Close(bool saveChanges)
        {
            if (saveChanges && _opened != null)
            {
                WriteOutput(_opened.Encode());
            }
            _opened = null;
        }
    }
}
