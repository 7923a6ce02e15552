// Stand-in for SecureBlackbox (not available here): what the new-API signers share -
// Config(string) keys, the "virtual TSA" protocol (RFC 3161 via System.Security.Cryptography.Pkcs) and the error model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace nsoftware.SecureBlackbox
{
    /// <summary>Chyba nového API; kódy po skupinách (TSP, CMS, XML, ASiC).</summary>
    public class SecureBlackboxException : SBBaseClasses.ESecureBlackboxError
    {
        public const int ErrorTSP = 0x1B001;
        public const int ErrorCMS = 0x1C001;
        public const int ErrorXML = 0x1D001;
        public const int ErrorASiC = 0x1E001;

        public int Code { get { return ErrorCode; } }

        public SecureBlackboxException(int code, string message, Exception inner = null) : base(code, message, inner)
        {
        }
    }

    /// <summary>Společný základ podepisovačů: konfigurace, vstupy/výstupy a výměna s virtuální TSA.</summary>
    public abstract class SignerBase<TNotification> : IDisposable where TNotification : SignerNotificationEventArgs
    {
        private readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Func<string, string, TNotification> _createArgs;

        public event EventHandler<TNotification> OnNotification;

        public Certificate SigningCertificate { get; set; }
        public Stream InputStream { get; set; }
        public Stream OutputStream { get; set; }
        public string TimestampServer { get; set; }
        /// <summary>
        /// Proxy is never read in this stub, while SecureBlackbox routes its TSA and revocation
        /// connections through these settings.
        /// </summary>
        public ProxySettings Proxy { get; } = new ProxySettings();
        public bool IgnoreChainValidationErrors { get; set; }

        protected SignerBase(Func<string, string, TNotification> createArgs)
        {
            _createArgs = createArgs;
        }

        /// <summary>"Klic=Hodnota" nastaví, "Klic" vrátí hodnotu ("" když není).</summary>
        public string Config(string setting)
        {
            int eq = setting.IndexOf('=');
            if (eq >= 0)
            {
                _config[setting.Substring(0, eq)] = setting.Substring(eq + 1);
                return string.Empty;
            }
            return _config.TryGetValue(setting, out string value) ? value : string.Empty;
        }

        protected string GetConfig(string key, string defaultValue = null)
        {
            return _config.TryGetValue(key, out string value) && value.Length > 0 ? value : defaultValue;
        }

        /// <summary>Vnořený podepisovač (ASiC): převezme konfiguraci, certifikát a TSA; jeho notifikace jdou přes tento objekt.</summary>
        internal void Delegate<T>(SignerBase<T> inner) where T : SignerNotificationEventArgs
        {
            foreach (KeyValuePair<string, string> item in _config)
            {
                inner.Config(item.Key + "=" + item.Value);
            }
            inner.SigningCertificate = SigningCertificate;
            inner.TimestampServer = TimestampServer;
            inner.IgnoreChainValidationErrors = IgnoreChainValidationErrors;
            inner.OnNotification += (s, e) =>
            {
                Notify(e.EventID, e.EventParam);
                inner.Config("TimestampResponse=" + Config("TimestampResponse"));
            };
        }

        protected void Notify(string eventId, string eventParam)
        {
            OnNotification?.Invoke(this, _createArgs(eventId, eventParam));
        }

        protected byte[] ReadInput(Stream s = null)
        {
            s = s ?? InputStream;
            if (s == null)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorCMS, "No input stream");
            }
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        protected void WriteOutput(byte[] data)
        {
            OutputStream.Write(data, 0, data.Length);
            OutputStream.Flush();
        }

        internal X509Certificate2 SigningX509()
        {
            X509Certificate2 cert = SigningCertificate?.X509;
            if (cert == null || !cert.HasPrivateKey)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorCMS, "Signing certificate with a private key is not set");
            }
            return cert;
        }

        internal static HashAlgorithmName HashName(string name)
        {
            switch ((name ?? "SHA256").Replace("-", "").ToUpperInvariant())
            {
                case "SHA1": return HashAlgorithmName.SHA1;
                case "SHA384": return HashAlgorithmName.SHA384;
                case "SHA512": return HashAlgorithmName.SHA512;
                default: return HashAlgorithmName.SHA256;
            }
        }

        internal static string HashOid(HashAlgorithmName h)
        {
            return h == HashAlgorithmName.SHA1 ? "1.3.14.3.2.26" : h == HashAlgorithmName.SHA384 ? "2.16.840.1.101.3.4.2.2"
                : h == HashAlgorithmName.SHA512 ? "2.16.840.1.101.3.4.2.3" : "2.16.840.1.101.3.4.2.1";
        }

        internal static string XmlDigestUrl(HashAlgorithmName h)
        {
            return h == HashAlgorithmName.SHA1 ? SignedXml.XmlDsigSHA1Url : h == HashAlgorithmName.SHA384 ? SignedXml.XmlDsigSHA384Url
                : h == HashAlgorithmName.SHA512 ? SignedXml.XmlDsigSHA512Url : SignedXml.XmlDsigSHA256Url;
        }

        /// <summary>
        /// Časové razítko přes "virtual://...?includecerts=&amp;reqpolicy=&amp;halg=" : žádost jde hexem v notifikaci "TimestampRequest",
        /// obsluha vrátí odpověď přes Config("TimestampResponse=HEX") ještě před návratem.
        /// Otisk: u hotového hashe algoritmus z halg, jinak Config TspHashAlgorithm (jinak halg, jinak SHA256).
        /// </summary>
        protected Rfc3161TimestampToken RequestTimestamp(byte[] data, bool dataIsHash)
        {
            Dictionary<string, string> query = (TimestampServer ?? "").Split('?').Skip(1).SelectMany(x => x.Split('&'))
                .Select(x => x.Split('=', 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1], StringComparer.OrdinalIgnoreCase);
            query.TryGetValue("halg", out string halgOid);
            query.TryGetValue("reqpolicy", out string policy);
            bool includeCerts = !query.TryGetValue("includecerts", out string ic) || ic != "false";

            string oid;
            byte[] hash;
            if (dataIsHash)
            {
                oid = halgOid ?? HashOid(HashAlgorithmName.SHA256);
                hash = data;
            }
            else
            {
                string tspHash = GetConfig("TspHashAlgorithm");
                HashAlgorithmName h = tspHash != null ? HashName(tspHash) : HashFromOid(halgOid);
                oid = HashOid(h);
                hash = CryptographicOperations.HashData(h, data);
            }

            byte[] nonce = RandomNumberGenerator.GetBytes(8);
            nonce[0] &= 0x7F;
            var request = Rfc3161TimestampRequest.CreateFromHash(hash, new Oid(oid), string.IsNullOrEmpty(policy) ? null : new Oid(policy), nonce, includeCerts);

            Config("TimestampResponse=");
            Notify("TimestampRequest", Convert.ToHexString(request.Encode()));
            string responseHex = GetConfig("TimestampResponse");
            if (responseHex == null)
            {
                throw new SecureBlackboxException(SecureBlackboxException.ErrorTSP, "Timestamping failed: no response from the TSA");
            }
            try
            {
                return request.ProcessResponse(Convert.FromHexString(responseHex), out _);
            }
            catch (CryptographicException ex)
            {
                Notify("TimestampError", ex.Message);
                throw new SecureBlackboxException(SecureBlackboxException.ErrorTSP, "Timestamping failed: " + ex.Message, ex);
            }
        }

        private static HashAlgorithmName HashFromOid(string oid)
        {
            return new[] { HashAlgorithmName.SHA1, HashAlgorithmName.SHA384, HashAlgorithmName.SHA512 }.FirstOrDefault(h => HashOid(h) == oid, HashAlgorithmName.SHA256);
        }

        public virtual void Dispose()
        {
        }
    }
}
