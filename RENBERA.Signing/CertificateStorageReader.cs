#pragma warning disable CS0105

using RENBERA.Shared.Tools.AppLogProxy;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Enums;
using RENBERA.Signing.Tools;
using SBCustomCertStorage;
using SBPAdES;
using SBUtils;
using SBWinCertStorage;
using SBX509;
using System;
using System.Collections.Generic;
using System.Linq;

using IAppLogProxy = RENBERA.Shared.Tools.AppLogProxy.IAppLogProxy;
using AppLogProxy_Empty = RENBERA.Shared.Tools.AppLogProxy.AppLogProxy_Empty;

using Other = RENBERA.Shared.Helpers.Other;

namespace RENBERA.Signing
{
    /// <summary>
    /// Provides access to the Operating System certificate storage.
    /// </summary>
    public class CertificateStorageReader
    {
        /// <summary>
        /// Both sets stay null when the parameterless constructor is used, which switches
        /// qualified-certificate detection off (see IsQCADetectionEnabled).
        /// </summary>
        HashSet<string> _QCAcerts_DiggestLookup;
        HashSet<string> _QCAcerts_SubjectsCNLookup;
        IAppLogProxy _logger = AppLogProxy_Empty.Default;

        /// <summary>
        /// Initialize an instance of the class for the detection of a Qualified certificate.
        /// </summary>
        /// <param name="QCAFingerprints">Sha256 fingerprints of Certificate Authority's certificates with QC.</param>
        /// <param name="QCASubjects">Certificate Authority's certificate subjects.</param>
        /// <param name="logger">Logger for debugging.</param>
        public CertificateStorageReader(IEnumerable<string> QCAFingerprints, IEnumerable<TName> QCASubjects, IAppLogProxy logger)
        {
            // HashSet<string> compares ordinally and case-sensitively. Configured fingerprints
            // must therefore match the case of the DigestToStr256 output that IsQCert looks up.
            _QCAcerts_DiggestLookup    = new HashSet<string>(QCAFingerprints);
            // Only the common name of each subject is kept, and duplicates collapse. This set is
            // used as a quick prefilter on the issuer CN.
            _QCAcerts_SubjectsCNLookup = new HashSet<string>(QCASubjects.Select(x => x.CommonName));
            _logger = logger;
        }

        /// <summary>
        /// Initialize instance of the class to obtain certification storage.
        /// </summary>
        public CertificateStorageReader()
        {
        }

        #region Logic for determining QCert status

        /// <summary>
        /// Is the detection status Qualified Certificate enabled.
        /// </summary>
        /// <returns></returns>
        private bool IsQCADetectionEnabled() => _QCAcerts_DiggestLookup != null && _QCAcerts_SubjectsCNLookup != null;

        /// <summary>
        /// Determine if the cert is certified as a Qualified Certificate.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public YesNowUnkownType IsCertQI(TElX509Certificate cert)
        {
            //Initialize storage
            using (TElWinCertStorage twcert_storage = GetWinCertStorage_ForIdenfifyIssuer())
                return IsQCert(cert, twcert_storage);
        }

        #endregion

        #region read cert by id 

        /// <summary>
        /// Reads the certificate from the certificate store based on the certificate fingerprint Sha256. The reader can search the local certificate store for certificates in the user store ("MY").
        /// <para />Returns <see cref="OldAPI_Certificate.Null"/> if no certificate was found.<para />
        /// <para />Remember to call the Dispose method when working with the <see cref="OldAPI_Certificate"/> class or use <see langword="using"/>.<para />
        /// Сaution the object of the class contains external resources.<para />
        /// </summary>
        /// <param name="fingerprint">Certificate fingerprint sha256 digest. Upper case.</param>
        public static OldAPI_Certificate GetCert_BySHA256(string fingerprint) => GetCert_BySHA256(Other.FromHexToByteArray(fingerprint));

        /// <summary>
        /// Reads the certificate from the certificate store based on the certificate fingerprint Sha256. The reader can search the local certificate store for certificates in the user store ("MY").
        /// <para />Returns <see cref="OldAPI_Certificate.Null"/> if no certificate was found.<para />
        /// <para />Remember to call the Dispose method when working with the <see cref="OldAPI_Certificate"/> class or use <see langword="using"/>.<para />
        /// Сaution the object of the class contains external resources.<para />
        /// </summary>
        /// <param name="fingerprint">Certificate fingerprint Sha256 digest. Upper case.</param>
        public static OldAPI_Certificate GetCert_BySHA256(byte[] fingerprint)
        {
            // The storage is not disposed here because it is handed to the returned
            // OldAPI_Certificate. Callers dispose that object, as the summary says.
            var certStore = GetWinCertStorage();

            using (var lookup = new TElCertificateLookup())
            {
                // Criteria and Options are raw numbers, and the SHA-1 overload uses the same two
                // values, so keep both overloads in step.
                lookup.Criteria = 0x1000;
                lookup.Options = 2;
                lookup.CertificateHash = fingerprint;
                // The hash algorithm must match the fingerprint: 32 bytes for SHA-256 here, 20
                // bytes for SHA-1 in the other overload.
                lookup.CertificateHashAlgorithm = TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA256;

                // FindFirst returns a negative index when nothing matches. Only the first match is
                // used, even if several certificates share the hash.
                int idx = certStore.FindFirst(lookup);
                if (idx < 0)
                    return OldAPI_Certificate.Null;

                return new OldAPI_Certificate(certStore.Certificates[idx], certStore, true);
            }
        }

        /// <summary>
        /// Reads the certificate from the certificate store based on the certificate fingerprint Sha1. The reader can search the local certificate store for certificates in the user store ("MY").
        /// <para />Returns <see cref="OldAPI_Certificate.Null"/> if no certificate was found.<para />
        /// <para />Remember to call the Dispose method when working with the <see cref="OldAPI_Certificate"/> class or use <see langword="using"/>.<para />
        /// Сaution the object of the class contains external resources.<para />
        /// </summary>
        /// <param name="fingerprint">Certificate fingerprint sha1 digest. Upper case.</param>
        public static OldAPI_Certificate GetCert_BySHA1(string fingerprint) => GetCert_BySHA1(Other.FromHexToByteArray(fingerprint));

        /// <summary>
        /// Reads the certificate from the certificate store based on the certificate fingerprint Sha1. The reader can search the local certificate store for certificates in the user store ("MY").
        /// <para />Returns <see cref="OldAPI_Certificate.Null"/> if no certificate was found.<para />
        /// <para />Remember to call the Dispose method when working with the <see cref="OldAPI_Certificate"/> class or use <see langword="using"/>.
        /// Сaution the object of the class contains external resources.<para />
        /// </summary>
        /// <param name="fingerprint">Certificate fingerprint Sha1 digest. Upper case.</param>
        public static OldAPI_Certificate GetCert_BySHA1(byte[] fingerprint)
        {
            var certStore = GetWinCertStorage();

            using (var lookup = new TElCertificateLookup())
            {
                lookup.Criteria = 0x1000;
                lookup.Options = 2;
                lookup.CertificateHash = fingerprint;
                lookup.CertificateHashAlgorithm = TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA1;

                int idx = certStore.FindFirst(lookup);
                if (idx < 0)
                    return OldAPI_Certificate.Null;

                return new OldAPI_Certificate(certStore.Certificates[idx], certStore, true);
            }
        }

        #endregion

        #region get all certs

        /// <summary>
        /// Gets all certificates.
        /// </summary>
        public List<CustomCertInfo> GetAll()
        {
            // Two stores are open at once. The "My" store is the one being listed. The My/Root/CA
            // store is used only to find issuers for the qualified check.
            using (var certStore = GetWinCertStorage())
                using (var twcert_storage_IIsQ = GetWinCertStorage_ForIdenfifyIssuer())
            {
                var certs = new List<CustomCertInfo>();

                for (int i = 0; i < certStore.Count; i++)
                {
                    var cert = certStore.Certificates[i];

                    var newCert = new CustomCertInfo();
                    // The fingerprint is in the same string form as the QCA digest set, so listed
                    // values can be compared with the configured fingerprints.
                    newCert.CertSHA256Fingerprint = SB_Utils.DigestToStr256(cert.GetHashSHA256());
                    newCert.ValidFromUtc = cert.ValidFrom;
                    newCert.ValidToUtc = cert.ValidTo;
                    newCert.Subject = cert.SubjectName;
                    newCert.Issuer = cert.IssuerName;
                    newCert.HasPrivateKey = cert.PrivateKeyExists;
                    // The byte order is reversed relative to the library's serial number array.
                    newCert.SerialNumber = cert.SerialNumber.Reverse().ToArray();

                    // Without QCA lists, IsQCert is left at whatever default CustomCertInfo gives
                    // it.
                    if (IsQCADetectionEnabled())
                        newCert.IsQCert = IsQCert(cert, twcert_storage_IIsQ);

                    newCert.Set_StoreLocation(cert.StorageName);

                    certs.Add(newCert);
                }

                return certs;
            }
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Returns Yes only when four checks pass: the issuer CN is listed, the issuer is found in
        /// My/Root/CA, the certificate's signature verifies against that issuer, and the issuer's
        /// SHA-256 is listed. Returns Unknown when the issuer is missing or any step throws.
        /// </summary>
        YesNowUnkownType IsQCert(TElX509Certificate cert, TElWinCertStorage twcs_ForIdentifyIssuer)
        {
            try
            {
                //The chain of certification for QCert ends with the issuer,
                //whose CN (Common Name) is mentioned in QCA.
                //Therefore, a quick cheating check is done for the given cert
                if (!_QCAcerts_SubjectsCNLookup.Contains(cert.IssuerName.CommonName))
                    return YesNowUnkownType.No;

                // If the CN matches, it could just be a fraudulent 
                // certificate to deceive the user, so need to carefully 
                // examine the signing certificate chain
                int issuerCertIndex = twcs_ForIdentifyIssuer.GetIssuerCertificate(cert);
                // An issuer absent from the local stores can be proven neither way, so the result
                // is Unknown rather than No.
                if (issuerCertIndex < 0)
                    return YesNowUnkownType.Unknown;

                // This check stops a certificate that only copies a listed issuer CN from passing.
                if (!cert.ValidateWithCA(twcs_ForIdentifyIssuer.Certificates[issuerCertIndex]))
                    return YesNowUnkownType.No;

                // The issuer's own fingerprint, not that of the checked certificate, is compared
                // with the QCA list.
                string issuerCertSha256 = SB_Utils.DigestToStr256(twcs_ForIdentifyIssuer.Certificates[issuerCertIndex].GetHashSHA256());

                if (_QCAcerts_DiggestLookup.Contains(issuerCertSha256))
                    return YesNowUnkownType.Yes;

                return YesNowUnkownType.No;
            }
            catch (Exception ex)
            {
                // Reading the subject for the log may itself throw. That error is swallowed so the
                // warning is still written with an empty subject.
                string subjectName = string.Empty;
                try
                {
                    subjectName = CertHelper.Get_IssuerOrSubjectString(cert.SubjectName);
                }
                catch { }

                _logger.LogWarning("IsQualify detect fail. Subject: \"" + subjectName + "\"", ex);
            }

            return YesNowUnkownType.Unknown;
        }

        TElWinCertStorage GetWinCertStorage_ForIdenfifyIssuer()
        {
            var result = new TElWinCertStorage();
            // Read-only, so issuer lookups never change the Windows stores.
            result.ReadOnly = true;

            // BeginUpdate/EndUpdate batch the three additions. The finally block guarantees
            // EndUpdate even if an Add throws.
            result.SystemStores.BeginUpdate();
            try
            {
                result.SystemStores.Add("My");
                result.SystemStores.Add("Root");
                result.SystemStores.Add("CA");
            }
            finally
            {
                result.SystemStores.EndUpdate();
            }

            return result;
        }

        /// <summary>
        /// Only the "My" store is opened, with no Root or CA stores, so lookups and listings see
        /// just the user's own certificates.
        /// </summary>
        static TElWinCertStorage GetWinCertStorage()
        {
            return new TElWinCertStorage()
            {
                SystemStores =
                {
                    "My"
                }
            };
        }

        #endregion
    }
}
