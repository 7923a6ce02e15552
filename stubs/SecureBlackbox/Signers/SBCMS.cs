// Stand-in for SecureBlackbox (not available here): old-API CMS messages (SBCMS) - a signed CMS opened with its
// (detached) content, its signatures and their time-stamps; handing on to System.Security.Cryptography.Pkcs.SignedCms.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using nsoftware.SecureBlackbox;
using SBX509;

namespace SBCMS
{
    public enum TSBCMSAdvancedSignatureValidity
    {
        casvUnknown,
        casvValid,
        casvSignatureCorrupted,
        casvSignerNotFound,
    }

    public class TElCMSMessage
    {
        internal SignedCms Cms;

        /// <summary>DER zápis ContentInfo (s doplněnými nepodepsanými atributy).</summary>
        public void Save(Stream dest)
        {
            byte[] data = Cms.Encode();
            dest.Write(data, 0, data.Length);
        }
    }

    public class TElSignedCMSMessage : TElCMSMessage
    {
        public bool UseImplicitContent { get; set; }

        /// <summary>Načte CMS; oddělená data z content (Stream.Null = bez dat). Neplatný vstup = výjimka.</summary>
        public void Open(Stream cms, Stream content, int cmsCount, int contentCount)
        {
            var ms = new MemoryStream();
            content?.CopyTo(ms);
            var input = new MemoryStream();
            cms.CopyTo(input);
            Cms = CmsTools.Decode(input.ToArray(), ms.Length > 0 ? ms.ToArray() : null);
        }

        public int SignatureCount { get { return Cms.SignerInfos.Count; } }

        public TElCMSSignature get_Signatures(int index)
        {
            return new TElCMSSignature(this, () => Cms.SignerInfos[index]);
        }

        public void Close()
        {
        }
    }

    /// <summary>Jeden podpis (SignerInfo) zprávy.</summary>
    public class TElCMSSignature
    {
        public class SigningCertificateAttribute
        {
            public int CertIDCount { get; internal set; }
        }

        internal readonly TElCMSMessage Message;
        internal readonly Func<SignerInfo> Info;

        internal TElCMSSignature(TElCMSMessage message, Func<SignerInfo> info)
        {
            Message = message;
            Info = info;
        }

        /// <summary>Počet položek atributu signing-certificate(-v2).</summary>
        public SigningCertificateAttribute SigningCertificate
        {
            get
            {
                CryptographicAttributeObject attr = Info().SignedAttributes.Cast<CryptographicAttributeObject>()
                    .FirstOrDefault(x => x.Oid.Value == CmsTools.OidSigningCertificateV2 || x.Oid.Value == "1.2.840.113549.1.9.16.2.12");
                return new SigningCertificateAttribute { CertIDCount = attr == null ? 0 : CountCertIds(attr.Values[0].RawData) };
            }
        }

        private static int CountCertIds(byte[] raw)
        {
            var certs = new System.Formats.Asn1.AsnReader(raw, System.Formats.Asn1.AsnEncodingRules.BER).ReadSequence().ReadSequence();
            int n = 0;
            while (certs.HasData)
            {
                certs.ReadEncodedValue();
                n++;
            }
            return n;
        }

        /// <summary>Certifikát podepisujícího z CMS, jinak null.</summary>
        public TElX509Certificate FindSigningCertificate()
        {
            var cert = Info().Certificate;
            return cert == null ? null : new TElX509Certificate(cert);
        }

        public TSBCMSAdvancedSignatureValidity LastValidationResult { get; internal set; }

        public TSBCertificateValidity LastValidatorValidity { get; internal set; }

        public TElCMSMessage GetSignedCMSMessage()
        {
            return Message;
        }
    }

    /// <summary>Časové razítko podpisu (token RFC 3161 je sám podepsaná CMS zpráva).</summary>
    public class TElCMSTimestamp
    {
        private readonly TElCMSMessage _token;

        internal TElCMSTimestamp(SignedCms token)
        {
            _token = new TElCMSMessage { Cms = token };
        }

        public int SignatureCount { get { return _token.Cms.SignerInfos.Count; } }

        public TElCMSSignature get_Signatures(int index)
        {
            return new TElCMSSignature(_token, () => _token.Cms.SignerInfos[index]);
        }
    }
}
