// Stand-in for SecureBlackbox (not available here): CMS/CAdES building blocks shared by CAdESSigner, ASiCSigner and
// TElCAdESSignatureProcessor - SignedCms/CmsSigner (System.Security.Cryptography.Pkcs), ESS signing-certificate-v2,
// signature time-stamp, CAdES-X-L certificate/revocation values (OCSP and CRL via BouncyCastle + HttpClient).
using System;
using System.Collections.Generic;
using System.Formats.Asn1;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;

namespace nsoftware.SecureBlackbox
{
    internal static class CmsTools
    {
        public const string OidSignatureTimestamp = "1.2.840.113549.1.9.16.2.14";
        public const string OidCertificateValues = "1.2.840.113549.1.9.16.2.23";
        public const string OidRevocationValues = "1.2.840.113549.1.9.16.2.24";
        public const string OidSigningCertificateV2 = "1.2.840.113549.1.9.16.2.47";

        /// <summary>Sdílené HTTP spojení (30 s) pro OCSP a CRL - i pro TElX509CertificateValidator.</summary>
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>Dekóduje CMS; u odděleného podpisu s daty (jinak bez nich). Chyba = výjimka.</summary>
        public static SignedCms Decode(byte[] cms, byte[] detachedData)
        {
            try
            {
                SignedCms result = detachedData == null ? new SignedCms() : new SignedCms(new ContentInfo(detachedData), true);
                result.Decode(cms);
                return result;
            }
            catch (CryptographicException ex)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorCMS, "Invalid CMS message: " + ex.Message, ex);
            }
        }

        /// <summary>Úrovně, které nesou certifikáty a revokační data (X-L, LT, A).</summary>
        public static bool HasValidationData(AdESSignatureLevels level)
        {
            return level == AdESSignatureLevels.aslXLType1 || level == AdESSignatureLevels.aslXLType2 || level == AdESSignatureLevels.aslExtendedXLType1
                || level == AdESSignatureLevels.aslExtendedXLType2 || level == AdESSignatureLevels.aslBaselineLT || level == AdESSignatureLevels.aslBaselineLTA
                || level == AdESSignatureLevels.aslA || level == AdESSignatureLevels.aslExtendedA;
        }

        /// <summary>CmsSigner s časem podpisu (UTCTime) a atributem signing-certificate-v2.</summary>
        public static CmsSigner CreateSigner(X509Certificate2 cert, string hashAlgorithm, string claimedSigningTime)
        {
            var signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert)
            {
                DigestAlgorithm = new Oid(SignerBase<SignerNotificationEventArgs>.HashOid(SignerBase<SignerNotificationEventArgs>.HashName(hashAlgorithm))),
                IncludeOption = X509IncludeOption.ExcludeRoot
            };
            DateTime time = string.IsNullOrEmpty(claimedSigningTime) ? DateTime.UtcNow
                : DateTime.Parse(claimedSigningTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            signer.SignedAttributes.Add(new Pkcs9SigningTime(time));
            signer.SignedAttributes.Add(new AsnEncodedData(OidSigningCertificateV2, SigningCertificateV2(cert)));
            return signer;
        }

        /// <summary>SigningCertificateV2 ::= SEQUENCE { SEQUENCE OF ESSCertIDv2 { certHash (SHA-256), issuerSerial } }</summary>
        private static byte[] SigningCertificateV2(X509Certificate2 cert)
        {
            var w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            using (w.PushSequence())
            using (w.PushSequence())
            {
                w.WriteOctetString(cert.GetCertHash(HashAlgorithmName.SHA256));
                using (w.PushSequence())
                {
                    using (w.PushSequence())
                    using (w.PushSequence(new Asn1Tag(TagClass.ContextSpecific, 4, true)))
                    {
                        w.WriteEncodedValue(cert.IssuerName.RawData);
                    }
                    w.WriteInteger(cert.SerialNumberBytes.Span);
                }
            }
            return w.Encode();
        }

        /// <summary>Razítko nad hodnotou podpisu jako nepodepsaný atribut signature-time-stamp.</summary>
        public static void AddSignatureTimestamp(SignerInfo signerInfo, Func<byte[], Rfc3161TimestampToken> timestamp)
        {
            Rfc3161TimestampToken token = timestamp(signerInfo.GetSignature());
            signerInfo.AddUnsignedAttribute(new AsnEncodedData(OidSignatureTimestamp, token.AsSignedCms().Encode()));
        }

        /// <summary>Razítka podpisu (signature-time-stamp) jako SignedCms.</summary>
        public static IEnumerable<SignedCms> GetTimestamps(SignerInfo signerInfo)
        {
            foreach (CryptographicAttributeObject attr in signerInfo.UnsignedAttributes)
            {
                if (attr.Oid.Value != OidSignatureTimestamp)
                    continue;
                foreach (AsnEncodedData value in attr.Values)
                {
                    var ts = new SignedCms();
                    ts.Decode(value.RawData);
                    yield return ts;
                }
            }
        }

        /// <summary>Razítko ts je platný RFC 3161 token a jeho podpis sedí na podpis info.</summary>
        public static bool TimestampMatches(SignedCms ts, SignerInfo info)
        {
            return Rfc3161TimestampToken.TryDecode(ts.Encode(), out Rfc3161TimestampToken token, out _) && token.VerifySignatureForSignerInfo(info, out _);
        }

        /// <summary>
        /// CAdES-X-L: certificate-values (certifikáty podpisu a razítek) a revocation-values (OCSP z AIA, CRL z CDP)
        /// jako nepodepsané atributy. Nedostupné OCSP/CRL se přeskočí (allowPartial), jinak výjimka.
        /// </summary>
        public static void AddValidationValues(SignedCms cms, SignerInfo signerInfo, bool allowPartial, Action<X509Certificate2, X509Certificate2, bool> certDone)
        {
            var pool = new X509Certificate2Collection(cms.Certificates);
            var chains = new List<X509Certificate2>();
            chains.AddRange(BuildChain(signerInfo.Certificate, pool));
            foreach (SignedCms ts in GetTimestamps(signerInfo))
            {
                pool.AddRange(ts.Certificates);
                chains.AddRange(BuildChain(ts.SignerInfos[0].Certificate, pool));
            }
            chains = chains.Where(x => x != null).GroupBy(x => x.Thumbprint).Select(x => x.First()).ToList();

            var crls = new List<byte[]>();
            var ocsps = new List<byte[]>();
            foreach (X509Certificate2 cert in chains)
            {
                X509Certificate2 issuer = chains.FirstOrDefault(x => x.SubjectName.RawData.SequenceEqual(cert.IssuerName.RawData) && x != cert);
                if (issuer == null)
                    continue;
                bool ok = TryOcsp(cert, issuer, ocsps) || TryCrl(cert, crls);
                if (!ok && !allowPartial)
                    throw new SecureBlackboxException(SecureBlackboxException.ErrorCMS, "No revocation information for " + cert.Subject);
                certDone?.Invoke(cert, issuer, ok);
            }

            var w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            {
                foreach (X509Certificate2 cert in chains)
                    w.WriteEncodedValue(cert.RawData);
            }
            signerInfo.AddUnsignedAttribute(new AsnEncodedData(OidCertificateValues, w.Encode()));

            w = new AsnWriter(AsnEncodingRules.DER);
            using (w.PushSequence())
            {
                WriteTaggedList(w, 0, crls);
                WriteTaggedList(w, 1, ocsps);
            }
            signerInfo.AddUnsignedAttribute(new AsnEncodedData(OidRevocationValues, w.Encode()));
        }

        private static void WriteTaggedList(AsnWriter w, int tag, List<byte[]> items)
        {
            if (items.Count == 0)
                return;
            using (w.PushSequence(new Asn1Tag(TagClass.ContextSpecific, tag, true)))
            using (w.PushSequence())
            {
                foreach (byte[] item in items)
                    w.WriteEncodedValue(item);
            }
        }

        private static IEnumerable<X509Certificate2> BuildChain(X509Certificate2 cert, X509Certificate2Collection pool)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                chain.ChainPolicy.ExtraStore.AddRange(pool);
                chain.Build(cert);
                return chain.ChainElements.Select(x => x.Certificate).ToList();
            }
        }

        /// <summary>OCSP dotaz (BouncyCastle) na adresu z AIA; do seznamu jde BasicOCSPResponse.</summary>
        private static bool TryOcsp(X509Certificate2 cert, X509Certificate2 issuer, List<byte[]> ocsps)
        {
            string url = cert.Extensions.OfType<X509AuthorityInformationAccessExtension>().SelectMany(x => x.EnumerateOcspUris()).FirstOrDefault();
            if (url == null)
                return false;
            try
            {
                var bcCert = new Org.BouncyCastle.X509.X509Certificate(cert.RawData);
                var bcIssuer = new Org.BouncyCastle.X509.X509Certificate(issuer.RawData);
                var resp = new OcspResp(PostOcsp(url, bcCert, bcIssuer));
                if (resp.Status != OcspRespStatus.Successful)
                    return false;
                var basic = (BasicOcspResp)resp.GetResponseObject();
                if (!basic.Verify(bcIssuer.GetPublicKey()) && !basic.GetCerts().Any(c => basic.Verify(c.GetPublicKey())))
                    return false;
                ocsps.Add(basic.GetEncoded());
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is AggregateException || ex is System.IO.IOException || ex is Org.BouncyCastle.Security.GeneralSecurityException)
            {
                return false;
            }
        }

        /// <summary>OCSP žádost (CertID se SHA-1) metodou POST; vrátí surovou odpověď, HTTP chyba = výjimka.</summary>
        internal static byte[] PostOcsp(string url, Org.BouncyCastle.X509.X509Certificate cert, Org.BouncyCastle.X509.X509Certificate issuer)
        {
            var gen = new OcspReqGenerator();
            gen.AddRequest(new CertificateID(CertificateID.DigestSha1, issuer, cert.SerialNumber));
            var content = new ByteArrayContent(gen.Generate().GetEncoded());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/ocsp-request");
            return Http.PostAsync(url, content).Result.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>CRL z první HTTP adresy v CDP.</summary>
        private static bool TryCrl(X509Certificate2 cert, List<byte[]> crls)
        {
            System.Security.Cryptography.X509Certificates.X509Extension ext = cert.Extensions[X509Extensions.CrlDistributionPoints.Id];
            if (ext == null)
                return false;
            string url = CrlDistPoint.GetInstance(Asn1Object.FromByteArray(ext.RawData)).GetDistributionPoints()
                .Select(dp => dp.DistributionPointName?.Name as GeneralNames).Where(x => x != null).SelectMany(x => x.GetNames())
                .Where(n => n.TagNo == GeneralName.UniformResourceIdentifier).Select(n => n.Name.ToString())
                .FirstOrDefault(u => u.StartsWith("http", StringComparison.OrdinalIgnoreCase));
            if (url == null)
                return false;
            try
            {
                byte[] crl = Http.GetByteArrayAsync(url).Result;
                new Org.BouncyCastle.X509.X509CrlParser().ReadCrl(crl);
                crls.Add(crl);
                return true;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is AggregateException || ex is System.IO.IOException || ex is Org.BouncyCastle.Security.GeneralSecurityException)
            {
                return false;
            }
        }
    }
}
