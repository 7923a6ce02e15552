// Stand-in for SecureBlackbox (not available here): new-API PDF signature verifier (nsoftware.SecureBlackbox.PDFVerifier) -
// reads the signatures and document time-stamps through the old-API PDF stand-in (SBPDF/SBPAdES: iTextSharp.LGPLv2.Core,
// System.Security.Cryptography.Pkcs) and checks the certificate chains with SBCertValidator (X509Chain, OCSP, CRL).
// The proxy is kept for the caller; the chain check goes out directly (the old-API validator has no proxy).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using SBCertValidator;
using SBCustomCertStorage;
using SBPAdES;
using SBPDF;
using SBX509;

namespace nsoftware.SecureBlackbox
{
    public enum PDFSignatureTypes { pstUnknown, pstLegacy, pstPAdES, pstDocumentTimestamp }

    public enum PAdESSignatureLevels { paslUnknown, paslGeneric, paslBaselineB, paslBaselineT, paslBaselineLT, paslBaselineLTA, paslBES, paslEPES, paslLTV }

    public enum SignatureValidities { svtValid, svtUnknown, svtCorrupted, svtSignerNotFound, svtFailure }

    public enum ChainValidities { cvtValid, cvtValidButUntrusted, cvtInvalid, cvtCantBeEstablished }

    /// <summary>Podrobnosti ověření řetězce (bity jako TSBCertificateValidityReason).</summary>
    [Flags]
    public enum ChainValidationDetails
    {
        cvrBadData = 0x0001,
        cvrRevoked = 0x0002,
        cvrNotYetValid = 0x0004,
        cvrExpired = 0x0008,
        cvrInvalidSignature = 0x0010,
        cvrUnknownCA = 0x0020,
        cvrCAUnauthorized = 0x0040,
        cvrCRLNotVerified = 0x0080,
        cvrOCSPNotVerified = 0x0100,
    }

    public class SecureBlackboxPDFVerifierException : SecureBlackboxException
    {
        /// <summary>Dokument neobsahuje žádný podpis.</summary>
        public const int ErrorNoSignatures = 26214408;
        public const int ErrorBadDocument = 26214401;

        public SecureBlackboxPDFVerifierException(int code, string message, Exception inner = null) : base(code, message, inner)
        {
        }
    }

    /// <summary>Ověření řetězce jednoho certifikátu (podepisujícího nebo autority časových razítek).</summary>
    public class PDFChainValidation
    {
        public Certificate Certificate { get; internal set; }
        public ChainValidities ChainValidationResult { get; internal set; }
        public ChainValidationDetails ChainValidationDetails { get; internal set; }
        public bool RevokedByOCSP { get; internal set; }
        public bool RevokedByCRL { get; internal set; }
        public string ValidationLog { get; internal set; }
    }

    /// <summary>Jeden podpis nebo časové razítko dokumentu.</summary>
    public class PDFSignature
    {
        public PDFSignatureTypes SignatureType { get; internal set; }
        public PAdESSignatureLevels Level { get; internal set; }
        public SignatureValidities SignatureValidationResult { get; internal set; } = SignatureValidities.svtUnknown;
        /// <summary>U časového razítka dokumentu certifikát autority.</summary>
        public Certificate SigningCertificate { get; internal set; }
        /// <summary>Certifikát autority prvního časového razítka, null bez razítka.</summary>
        public Certificate TimestampCertificate { get; internal set; }
        /// <summary>Čas z /M (počítač podepisujícího), UTC.</summary>
        public DateTime ClaimedSigningTime { get; internal set; }
        /// <summary>Čas z časového razítka, UTC; DateTime.MinValue bez razítka.</summary>
        public DateTime ValidatedSigningTime { get; internal set; }
        public string HashAlgorithm { get; internal set; }
        public string KeyAlgorithm { get; internal set; }
        public int KeyBits { get; internal set; }
        /// <summary>Řetězce: [0] podepisující certifikát, pak certifikáty časových razítek.</summary>
        public List<PDFChainValidation> Chains { get; } = new List<PDFChainValidation>();
    }

    public class PDFVerifierSignatureFoundEventArgs : EventArgs
    {
        public int Index { get; }

        public PDFVerifierSignatureFoundEventArgs(int index)
        {
            Index = index;
        }
    }

    public class PDFVerifier : IDisposable
    {
        public string InputFile { get; set; }
        public ProxySettings Proxy { get; } = new ProxySettings();
        /// <summary>Všechny podpisy dokumentu (naplněné před prvním OnSignatureFound), po Verify s výsledky.</summary>
        public List<PDFSignature> Signatures { get; } = new List<PDFSignature>();
        /// <summary>Certifikáty, kterým se při ověření řetězců navíc důvěřuje.</summary>
        public CertificateList TrustedCertificates { get; } = new CertificateList();
        /// <summary>Před ověřením každého podpisu.</summary>
        public event EventHandler<PDFVerifierSignatureFoundEventArgs> OnSignatureFound;

        public void Verify()
        {
            Signatures.Clear();
            using (FileStream fs = File.OpenRead(InputFile))
            using (var document = new TElPDFDocument())
            {
                try
                {
                    document.Open(fs);
                }
                catch (Exception ex) when (!(ex is IOException))
                {
                    throw new SecureBlackboxPDFVerifierException(SecureBlackboxPDFVerifierException.ErrorBadDocument, "Not a PDF document: " + ex.Message, ex);
                }
                if (document.SignatureCount == 0)
                    throw new SecureBlackboxPDFVerifierException(SecureBlackboxPDFVerifierException.ErrorNoSignatures, "The document is not signed.");
                bool hasRevocationData = document.DSS.OCSPResponses.Count + document.DSS.CRLs.Count > 0;
                foreach (TElPDFSignature sig in document.Signatures)
                    Signatures.Add(Read(sig, hasRevocationData));
                for (int i = 0; i < Signatures.Count; i++)
                {
                    OnSignatureFound?.Invoke(this, new PDFVerifierSignatureFoundEventArgs(i));
                    Validate(document.Signatures[i], Signatures[i]);
                }
            }
        }

        private static PDFSignature Read(TElPDFSignature sig, bool hasRevocationData)
        {
            var handler = (TElPDFAdvancedPublicKeySecurityHandler)sig.Handler;
            var result = new PDFSignature { ClaimedSigningTime = sig.SigningTime };
            if (sig.IsDocumentTimestamp)
                result.SignatureType = PDFSignatureTypes.pstDocumentTimestamp;
            else if (sig.SubFilter == "ETSI.CAdES.detached")
                result.SignatureType = PDFSignatureTypes.pstPAdES;
            else
                result.SignatureType = PDFSignatureTypes.pstLegacy;
            if (handler.CMS == null)
            {
                result.SignatureValidationResult = SignatureValidities.svtCorrupted;
                return result;
            }
            if (result.SignatureType == PDFSignatureTypes.pstPAdES)
                result.Level = handler.TimestampCount == 0 ? PAdESSignatureLevels.paslBaselineB : hasRevocationData ? PAdESSignatureLevels.paslLTV : PAdESSignatureLevels.paslBaselineT;
            var info = handler.CMS.Cms.SignerInfos[0];
            result.SigningCertificate = info.Certificate == null ? null : new Certificate(info.Certificate);
            if (handler.TimestampCount > 0)
            {
                result.TimestampCertificate = new Certificate(handler.Timestamps[0].Certificate.X509);
                result.ValidatedSigningTime = handler.Timestamps[0].Time;
            }
            result.HashAlgorithm = (info.DigestAlgorithm.FriendlyName ?? info.DigestAlgorithm.Value).ToUpperInvariant();
            if (info.Certificate != null)
            {
                result.KeyAlgorithm = info.Certificate.GetRSAPublicKey() != null ? "RSA" : info.Certificate.GetECDsaPublicKey() != null ? "ECDSA" : info.Certificate.PublicKey.Oid.FriendlyName;
                result.KeyBits = info.Certificate.GetRSAPublicKey()?.KeySize ?? info.Certificate.GetECDsaPublicKey()?.KeySize ?? 0;
            }
            return result;
        }

        /// <summary>Podpis (s razítky) a řetězce certifikátů k času razítka (bez razítka k teď), s kontrolou OCSP a CRL.</summary>
        private void Validate(TElPDFSignature sig, PDFSignature result)
        {
            var handler = (TElPDFAdvancedPublicKeySecurityHandler)sig.Handler;
            if (handler.CMS == null)
                return;
            handler.ValidationMoment = handler.TimestampCount > 0 ? handler.Timestamps[0].Time : DateTime.UtcNow;
            handler.ForceCompleteChainValidation = true;
            handler.IgnoreTimestampFailure = false;
            PDFChainValidation chain = null;
            handler.OnCertValidatorPrepared += (object sender, ref TElX509CertificateValidator validator, TElX509Certificate cert) =>
            {
                var current = chain = new PDFChainValidation { Certificate = new Certificate(cert.X509) };
                validator.InitializeWinStorages();
                var trusted = new TElMemoryCertStorage();
                foreach (Certificate c in TrustedCertificates)
                    trusted.Add(new TElX509Certificate(c.X509), false);
                validator.AddTrustedCertificates(trusted);
                validator.RevocationCheckPreference = TSBX509RevocationCheckPreference.rcpPreferOCSP;
                // kódy odvolání podle SBCertValidator (OCSP 2005, CRL 1005)
                validator.OnOCSPError += (s, c, location, client, code) => current.RevokedByOCSP |= code == 2005;
                validator.OnCRLError += (s, c, location, retriever, code) => current.RevokedByCRL |= code == 1005;
            };
            handler.OnCertValidatorFinished += (sender, validator, cert, validity, reason) =>
            {
                var details = (ChainValidationDetails)reason;
                var untrustedOnly = ChainValidationDetails.cvrUnknownCA | ChainValidationDetails.cvrCRLNotVerified | ChainValidationDetails.cvrOCSPNotVerified;
                if (validity == TSBCertificateValidity.cvOk)
                    chain.ChainValidationResult = ChainValidities.cvtValid;
                else if (validity == TSBCertificateValidity.cvChainUnvalidated)
                    chain.ChainValidationResult = ChainValidities.cvtCantBeEstablished;
                else if (validity == TSBCertificateValidity.cvSelfSigned || (details & ~untrustedOnly) == 0)
                    chain.ChainValidationResult = ChainValidities.cvtValidButUntrusted;
                else
                    chain.ChainValidationResult = ChainValidities.cvtInvalid;
                chain.ChainValidationDetails = details;
                chain.ValidationLog = validator.InternalLogger.Log.Text;
                result.Chains.Add(chain);
            };
            result.SignatureValidationResult = sig.Validate() ? SignatureValidities.svtValid : SignatureValidities.svtCorrupted;
        }

        public void Dispose()
        {
        }
    }
}
