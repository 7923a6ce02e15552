// Stand-in for SecureBlackbox (not available here): old-API certificate-chain validation with OCSP/CRL
// (SBCertValidator and the retriever/client types of SBOCSPClient, SBHTTPOCSPClient, SBCRL, SBCRLStorage, SBHTTPCRL,
// SBCertRetriever, SBHTTPCertRetriever). The chain is built by X509Chain; revocation is checked here by
// BouncyCastle OCSP/CRL over the HttpClient shared with CmsTools, and the raw responses are kept for validation data (LTV).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using SBCRL;
using SBCRLStorage;
using SBCertRetriever;
using SBCustomCertStorage;
using SBOCSPClient;
using SBUtils;
using SBX509;
using SBX509Ext;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace SBOCSPClient
{
    public class TElDNSSettings
    {
        public bool Enabled { get; set; }
    }

    public class TElHTTPTransportSettings
    {
        public TElDNSSettings DNS { get; } = new TElDNSSettings();
    }

    public class TElOCSPClient
    {
        public TElHTTPTransportSettings HTTPClient { get; } = new TElHTTPTransportSettings();
    }

    /// <summary>Odpověď OCSP (jen typ parametru událostí; data nenese).</summary>
    public class TElOCSPResponse
    {
    }
}

namespace SBHTTPOCSPClient
{
    public class TElHTTPOCSPClient : TElOCSPClient
    {
    }
}

namespace SBCRL
{
    /// <summary>CRL (jen typ parametru událostí; data nenese).</summary>
    public class TElAbstractCRL
    {
    }
}

namespace SBCRLStorage
{
    public class TElCustomCRLStorage
    {
    }

    public class TElCustomCRLRetriever
    {
        public TElHTTPTransportSettings HTTPClient { get; } = new TElHTTPTransportSettings();
    }
}

namespace SBHTTPCRL
{
    public class TElHTTPCRLRetriever : TElCustomCRLRetriever
    {
    }
}

namespace SBCertRetriever
{
    public class TElCustomCertificateRetriever
    {
        public TElHTTPTransportSettings HTTPClient { get; } = new TElHTTPTransportSettings();
    }
}

namespace SBHTTPCertRetriever
{
    public class TElHTTPCertificateRetriever : TElCustomCertificateRetriever
    {
    }
}

namespace SBCertValidator
{
    /// <summary>Obě pojmenování z různých verzí knihovny.</summary>
    public enum TSBX509RevocationCheckPreference
    {
        rcpPreferCRL,
        rcpPreferOCSP,
        rcpCheckBoth,
        crpPreferCRL = rcpPreferCRL,
        crpPreferOCSP = rcpPreferOCSP,
        crpCheckAll = rcpCheckBoth,
    }

    /// <summary>Bity důvodu (reason) výsledku ověření.</summary>
    [Flags]
    public enum TSBCertificateValidityReason
    {
        vrBadData = 0x0001,
        vrRevoked = 0x0002,
        vrNotYetValid = 0x0004,
        vrExpired = 0x0008,
        vrInvalidSignature = 0x0010,
        vrUnknownCA = 0x0020,
        vrCAUnauthorized = 0x0040,
        vrCRLNotVerified = 0x0080,
        vrOCSPNotVerified = 0x0100,
    }

    public class TElX509CertificateValidatorLogger
    {
        public TElStringList Log { get; } = new TElStringList();
    }

    public delegate void TSBBeforeCRLRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever);
    public delegate void TSBBeforeOCSPClientUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, string OCSPLocation, ref TElOCSPClient OCSPClient);
    public delegate void TSBBeforeCertificateRetrieverUseEvent(object Sender, TElX509Certificate Certificate, TSBGeneralName NameType, string Location, ref TElCustomCertificateRetriever Retriever);
    public delegate void TSBCRLErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElCustomCRLRetriever Retriever, int ErrorCode);
    public delegate void TSBOCSPErrorEvent(object Sender, TElX509Certificate Certificate, string Location, TElOCSPClient Client, int ErrorCode);
    public delegate void TSBCRLNeededEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TElCustomCRLStorage CRLs);
    public delegate void TSBCRLRetrievedEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TSBGeneralName NameType, string Location, TElAbstractCRL CRL);
    public delegate void TSBAfterCRLUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElAbstractCRL CRL);
    public delegate void TSBAfterOCSPResponseUseEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, TElOCSPResponse Response);
    public delegate void TSBBeforeCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate);
    public delegate void TSBAfterCertificateValidationEvent(object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, ref TSBCertificateValidity Validity, ref int Reason, ref bool DoContinue);

    public class TElX509CertificateValidator : IDisposable
    {
        internal readonly X509Certificate2Collection _extra = new X509Certificate2Collection();
        private readonly X509Certificate2Collection _trusted = new X509Certificate2Collection();

        public bool IgnoreSystemTrust { get; set; }
        public bool CheckCRL { get; set; } = true;
        public bool CheckOCSP { get; set; } = true;
        public bool MandatoryCRLCheck { get; set; }
        public bool MandatoryOCSPCheck { get; set; }
        public bool MandatoryRevocationCheck { get; set; }
        public TSBX509RevocationCheckPreference RevocationCheckPreference { get; set; } = TSBX509RevocationCheckPreference.rcpPreferOCSP;
        public bool ForceRevocationCheckForRoot { get; set; }
        /// <summary>
        /// This option and those at 156, 158, 159 and 160 are never read in this stub, so setting
        /// them changes nothing. In SecureBlackbox they steer how the chain is validated.
        /// </summary>
        public bool LookupCRLByNameIfDPNotPresent { get; set; }
        public bool ForceCompleteChainValidationForTrusted { get; set; }
        public bool UseSystemStorages { get; set; } = true;
        public bool IgnoreSSLKeyUsage { get; set; }
        public bool PromoteLongOCSPResponses { get; set; }
        public bool IgnoreBadOCSPChains { get; set; }

        /// <summary>Okamžik, ke kterému se řetězec ověřuje (nastavuje ho handler podpisu); null = teď.</summary>
        internal DateTime? ValidationMoment;

        /// <summary>Sebrané důkazy pro data pro ověření (LTV): certifikáty řetězce, odpovědi OCSP, CRL.</summary>
        internal readonly List<X509Certificate2> UsedCertificates = new List<X509Certificate2>();
        internal readonly List<byte[]> UsedOCSPResponses = new List<byte[]>();
        internal readonly List<byte[]> UsedCRLs = new List<byte[]>();

        public TElX509CertificateValidatorLogger Logger { get; set; }

        public TElX509CertificateValidatorLogger InternalLogger { get; } = new TElX509CertificateValidatorLogger();

        public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse;
        public event TSBBeforeOCSPClientUseEvent OnBeforeOCSPClientUse;
        /// <summary>
        /// Never raised in this stub, which never downloads a missing issuer certificate, unlike
        /// SecureBlackbox, which fetches it through the retriever this event hands out.
        /// </summary>
        public event TSBBeforeCertificateRetrieverUseEvent OnBeforeCertificateRetrieverUse;
        public event TSBCRLErrorEvent OnCRLError;
        public event TSBOCSPErrorEvent OnOCSPError;
        public event TSBCRLNeededEvent OnCRLNeeded;
        public event TSBCRLRetrievedEvent OnCRLRetrieved;
        public event TSBAfterCRLUseEvent OnAfterCRLUse;
        public event TSBAfterOCSPResponseUseEvent OnAfterOCSPResponseUse;
        public event TSBBeforeCertificateValidationEvent OnBeforeCertificateValidation;
        public event TSBAfterCertificateValidationEvent OnAfterCertificateValidation;

        /// <summary>Mezilehlé certifikáty z úložišť "My" a "CA", důvěryhodné z "Root" (aktuální uživatel).</summary>
        public void InitializeWinStorages()
        {
            foreach (var (name, target) in new[] { (StoreName.My, _extra), (StoreName.CertificateAuthority, _extra), (StoreName.Root, _trusted) })
            {
                using (var store = new X509Store(name, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadOnly);
                    target.AddRange(store.Certificates);
                }
            }
        }

        public void AddTrustedCertificates(TElCustomCertStorage storage)
        {
            foreach (TElX509Certificate c in storage.Certificates)
                _trusted.Add(c.X509);
        }

        private void Log(string message)
        {
            InternalLogger.Log.Add(message);
            Logger?.Log.Add(message);
        }

        public void Validate(TElX509Certificate certificate, ref TSBCertificateValidity validity, ref int reason)
        {
            var r = (TSBCertificateValidityReason)0;
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationTime = (ValidationMoment ?? DateTime.UtcNow).ToLocalTime();
                chain.ChainPolicy.ExtraStore.AddRange(_extra);
                chain.ChainPolicy.ExtraStore.AddRange(_trusted);
                if (IgnoreSystemTrust || !UseSystemStorages)
                {
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.AddRange(_trusted);
                }
                chain.Build(certificate.X509);

                X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                bool rootTrusted = _trusted.Contains(root);
                foreach (X509ChainStatus s in chain.ChainStatus)
                {
                    Log("Chain: " + s.Status + " " + s.StatusInformation.Trim());
                    switch (s.Status)
                    {
                        case X509ChainStatusFlags.NotTimeValid:
                            r |= certificate.X509.NotBefore > chain.ChainPolicy.VerificationTime ? TSBCertificateValidityReason.vrNotYetValid : TSBCertificateValidityReason.vrExpired;
                            break;
                        case X509ChainStatusFlags.NotSignatureValid:
                            r |= TSBCertificateValidityReason.vrInvalidSignature;
                            break;
                        case X509ChainStatusFlags.UntrustedRoot:
                        case X509ChainStatusFlags.PartialChain:
                            if (!rootTrusted || s.Status == X509ChainStatusFlags.PartialChain)
                                r |= TSBCertificateValidityReason.vrUnknownCA;
                            break;
                        case X509ChainStatusFlags.InvalidBasicConstraints:
                            r |= TSBCertificateValidityReason.vrCAUnauthorized;
                            break;
                        case X509ChainStatusFlags.Revoked:
                            r |= TSBCertificateValidityReason.vrRevoked;
                            break;
                    }
                }

                int last = chain.ChainElements.Count - (ForceRevocationCheckForRoot ? 0 : 1);
                for (int i = 0; i < chain.ChainElements.Count; i++)
                {
                    X509Certificate2 cert = chain.ChainElements[i].Certificate;
                    X509Certificate2 ca = chain.ChainElements[Math.Min(i + 1, chain.ChainElements.Count - 1)].Certificate;
                    UsedCertificates.Add(cert);
                    if (i >= last || (!CheckOCSP && !CheckCRL))
                        continue;

                    var sbCert = new TElX509Certificate(cert);
                    var sbCa = new TElX509Certificate(ca);
                    OnBeforeCertificateValidation?.Invoke(this, sbCert, sbCa);
                    var cr = CheckRevocation(sbCert, sbCa);
                    var cv = cr == 0 ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
                    int ci = (int)cr;
                    bool doContinue = true;
                    OnAfterCertificateValidation?.Invoke(this, sbCert, sbCa, ref cv, ref ci, ref doContinue);
                    r |= (TSBCertificateValidityReason)ci;
                    if (!doContinue)
                        break;
                }
            }

            reason = (int)r;
            if (r == 0)
                validity = TSBCertificateValidity.cvOk;
            else if (r == TSBCertificateValidityReason.vrUnknownCA && certificate.X509.SubjectName.RawData.AsSpan().SequenceEqual(certificate.X509.IssuerName.RawData))
                validity = TSBCertificateValidity.cvSelfSigned;
            else if ((r & ~(TSBCertificateValidityReason.vrCRLNotVerified | TSBCertificateValidityReason.vrOCSPNotVerified)) == 0)
                validity = TSBCertificateValidity.cvChainUnvalidated;
            else
                validity = TSBCertificateValidity.cvInvalid;
            Log("Validity: " + validity + ", reason: " + r);
        }

        /// <summary>Stav odvolání podle preference: 0 = v pořádku, vrRevoked, nebo vrOCSPNotVerified/vrCRLNotVerified (jen je-li kontrola povinná).</summary>
        private TSBCertificateValidityReason CheckRevocation(TElX509Certificate cert, TElX509Certificate ca)
        {
            var parser = new X509CertificateParser();
            BcCert bcCert = parser.ReadCertificate(cert.X509.RawData);
            BcCert bcCa = parser.ReadCertificate(ca.X509.RawData);

            bool? ocsp = null, crl = null;
            bool both = RevocationCheckPreference == TSBX509RevocationCheckPreference.rcpCheckBoth;
            bool ocspFirst = RevocationCheckPreference != TSBX509RevocationCheckPreference.rcpPreferCRL;
            if (CheckOCSP && ocspFirst)
                ocsp = CheckOCSPStatus(cert, ca, bcCert, bcCa);
            if (CheckCRL && (both || ocsp == null))
                crl = CheckCRLStatus(cert, ca, bcCert, bcCa);
            if (CheckOCSP && !ocspFirst && (both || crl == null))
                ocsp = CheckOCSPStatus(cert, ca, bcCert, bcCa);

            if (ocsp == false || crl == false)
                return TSBCertificateValidityReason.vrRevoked;
            var r = (TSBCertificateValidityReason)0;
            if (ocsp == null && crl == null && MandatoryRevocationCheck)
                r |= CheckOCSP ? TSBCertificateValidityReason.vrOCSPNotVerified : TSBCertificateValidityReason.vrCRLNotVerified;
            if (ocsp == null && CheckOCSP && MandatoryOCSPCheck)
                r |= TSBCertificateValidityReason.vrOCSPNotVerified;
            if (crl == null && CheckCRL && MandatoryCRLCheck && (both || ocsp == null))
                r |= TSBCertificateValidityReason.vrCRLNotVerified;
            return r;
        }

        /// <summary>true = v pořádku, false = odvolán, null = nezjištěno.</summary>
        private bool? CheckOCSPStatus(TElX509Certificate cert, TElX509Certificate ca, BcCert bcCert, BcCert bcCa)
        {
            var aia = AuthorityInformationAccess.GetInstance(bcCert.GetExtensionParsedValue(X509Extensions.AuthorityInfoAccess));
            string url = aia?.GetAccessDescriptions().Where(x => x.AccessMethod.Equals(AccessDescription.IdADOcsp))
                .Select(x => x.AccessLocation.Name.ToString()).FirstOrDefault();
            if (url == null)
                return null;

            TElOCSPClient client = new SBHTTPOCSPClient.TElHTTPOCSPClient();
            // A client that a handler returns through ref only reaches OnOCSPError. The request
            // always goes through CmsTools.PostOcsp, whereas SecureBlackbox sends it with the
            // returned client.
            OnBeforeOCSPClientUse?.Invoke(this, cert, ca, url, ref client);
            int error = 2003;
            try
            {
                byte[] data = nsoftware.SecureBlackbox.CmsTools.PostOcsp(url, bcCert, bcCa);

                error = 2004;
                var resp = new OcspResp(data);
                var basic = (BasicOcspResp)resp.GetResponseObject();
                error = 2001;
                BcCert signer = basic.GetCerts().FirstOrDefault(x => x.IssuerDN.Equivalent(bcCa.SubjectDN) && Verifies(x, bcCa)) ?? bcCa;
                if (!basic.Verify(signer.GetPublicKey()))
                    throw new InvalidOperationException("OCSP signature");

                error = 2004;
                SingleResp single = basic.Responses.First(x => x.GetCertID().SerialNumber.Equals(bcCert.SerialNumber));
                UsedOCSPResponses.Add(data);
                OnAfterOCSPResponseUse?.Invoke(this, cert, ca, new TElOCSPResponse());
                object status = single.GetCertStatus();
                Log("OCSP " + url + ": " + (status == null ? "good" : status.GetType().Name));
                if (status is RevokedStatus)
                {
                    OnOCSPError?.Invoke(this, cert, url, client, 2005);
                    return false;
                }
                return status == null ? true : null;
            }
            catch (Exception ex)
            {
                Log("OCSP " + url + " error " + error + ": " + ex.Message);
                OnOCSPError?.Invoke(this, cert, url, client, error);
                return null;
            }
        }

        private bool? CheckCRLStatus(TElX509Certificate cert, TElX509Certificate ca, BcCert bcCert, BcCert bcCa)
        {
            var cdp = CrlDistPoint.GetInstance(bcCert.GetExtensionParsedValue(X509Extensions.CrlDistributionPoints));
            string url = cdp?.GetDistributionPoints()
                .Select(x => x.DistributionPointName?.Name).OfType<GeneralNames>()
                .SelectMany(x => x.GetNames()).Where(x => x.TagNo == GeneralName.UniformResourceIdentifier)
                .Select(x => x.Name.ToString()).FirstOrDefault();
            if (url == null)
                return null;

            TElCustomCRLStorage storage = new TElCustomCRLStorage();
            // CRLs that a handler returns in the storage are never consulted. The CRL is always
            // downloaded, unlike SecureBlackbox, which uses the CRLs it is given.
            OnCRLNeeded?.Invoke(this, cert, ca, ref storage);
            TElCustomCRLRetriever retriever = new SBHTTPCRL.TElHTTPCRLRetriever();
            // As with the OCSP client, a replaced retriever only reaches OnCRLError. The download
            // always uses CmsTools.Http.
            OnBeforeCRLRetrieverUse?.Invoke(this, cert, ca, TSBGeneralName.gnUniformResourceIdentifier, url, ref retriever);
            int error = 1003;
            try
            {
                byte[] data = nsoftware.SecureBlackbox.CmsTools.Http.GetByteArrayAsync(url).Result;
                var crl = new X509CrlParser().ReadCrl(data);
                var sbCrl = new TElAbstractCRL();
                OnCRLRetrieved?.Invoke(this, cert, ca, TSBGeneralName.gnUniformResourceIdentifier, url, sbCrl);
                error = 1001;
                crl.Verify(bcCa.GetPublicKey());
                UsedCRLs.Add(data);
                OnAfterCRLUse?.Invoke(this, cert, ca, sbCrl);
                bool revoked = crl.IsRevoked(bcCert);
                Log("CRL " + url + ": " + (revoked ? "revoked" : "good"));
                if (revoked)
                    OnCRLError?.Invoke(this, cert, url, retriever, 1005);
                return !revoked;
            }
            catch (Exception ex)
            {
                Log("CRL " + url + " error " + error + ": " + ex.Message);
                OnCRLError?.Invoke(this, cert, url, retriever, error);
                return null;
            }
        }

        private static bool Verifies(BcCert cert, BcCert ca)
        {
            try
            {
                cert.Verify(ca.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
