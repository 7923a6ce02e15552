// Stand-in for servers that cannot be had here (a qualified time-stamp authority, the OCSP responder and the CRL
// distribution point of a CA): a small HTTP server on 127.0.0.1 that answers each request from what it carries,
// handing the real work on to BouncyCastle (TSP, OCSP, CRL, certificate generation).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X509.Qualified;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509.Extension;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace PkiServer
{
    public sealed class PkiServer : IDisposable
    {
        private const string DefaultTsaPolicy = "1.3.6.1.4.1.99999.1.1";
        private static readonly SecureRandom random = new SecureRandom();

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        /// <summary>
        /// Issued and revoked serials are held only in memory, so a new instance or a restarted
        /// process answers unknown over OCSP, and lists nothing on the CRL, for certificates issued
        /// earlier.
        /// </summary>
        private readonly HashSet<BigInteger> issued = new HashSet<BigInteger>();
        private readonly Dictionary<BigInteger, DateTime> revoked = new Dictionary<BigInteger, DateTime>();
        private AsymmetricCipherKeyPair caKey;
        private BcCert caBc;
        private AsymmetricCipherKeyPair tsaKey;
        private BcCert tsaBc;
        private long tsaSerial;
        private long crlNumber;

        public string BaseUrl { get; private set; }
        public string TsaUrl { get { return BaseUrl + "tsa"; } }
        public string OcspUrl { get { return BaseUrl + "ocsp"; } }
        public string CrlUrl { get { return BaseUrl + "crl"; } }
        public X509Certificate2 CaCert { get; private set; }
        public X509Certificate2 TsaCert { get; private set; }

        public static PkiServer Start(int port = 0)
        {
            return Start(port, null, null);
        }

        public static PkiServer Start(int port, byte[] caPfx, string caPass)
        {
            PkiServer server = new PkiServer();
            if (caPfx != null)
            {
                Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                store.Load(new MemoryStream(caPfx), (caPass ?? "").ToCharArray());
                foreach (string alias in store.Aliases)
                {
                    if (store.IsKeyEntry(alias))
                    {
                        server.caBc = store.GetCertificate(alias).Certificate;
                        server.caKey = new AsymmetricCipherKeyPair(server.caBc.GetPublicKey(), store.GetKey(alias).Key);
                        break;
                    }
                }
            }
            else
            {
                server.caKey = NewKey();
                X509Name caName = new X509Name("CN=RENBERA Test CA, O=PkiServer stand-in, C=CZ");
                server.caBc = server.MakeCert(caName, server.caKey.Public, DateTime.UtcNow.AddDays(-2), 10, gen =>
                {
                    gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                    gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
                    gen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(server.caKey.Public));
                }, server.caKey.Private, caName);
            }
            server.CaCert = X509CertificateLoader.LoadCertificate(server.caBc.GetEncoded());

            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            server.BaseUrl = "http://127.0.0.1:" + port + "/";

            server.tsaKey = NewKey();
            server.tsaBc = server.MakeCert(new X509Name("CN=RENBERA Test TSA, O=PkiServer stand-in, C=CZ"), server.tsaKey.Public, DateTime.UtcNow.AddDays(-1), 2, gen =>
            {
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
                gen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
                server.AddRevocationAddresses(gen);
            });
            server.TsaCert = X509CertificateLoader.LoadPkcs12(server.ToPfx(server.tsaBc, server.tsaKey, "tsa"), "tsa");

            server.listener.Prefixes.Add(server.BaseUrl);
            server.listener.Start();
            new Thread(server.Listen) { IsBackground = true, Name = "PkiServer" }.Start();
            return server;
        }

        public byte[] IssueSignerPfx(string subjectName, string password, bool qualified = false)
        {
            AsymmetricCipherKeyPair key = NewKey();
            X509Name subject = new X509Name(subjectName.Contains("=") ? subjectName : "CN=" + subjectName);
            BcCert cert = MakeCert(subject, key.Public, DateTime.UtcNow.AddDays(-1), 2, gen =>
            {
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
                AddRevocationAddresses(gen);
                if (qualified)
                {
                    // EU QC statements: QcCompliance, QcSSCD, QcType esign
                    gen.AddExtension(X509Extensions.QCStatements, false, new DerSequence(
                        new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.1")),
                        new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.4")),
                        new QCStatement(new DerObjectIdentifier("0.4.0.1862.1.6"), new DerSequence(new DerObjectIdentifier("0.4.0.1862.1.6.1")))));
                }
            });
            return ToPfx(cert, key, password);
        }

        // CRL and OCSP addresses (and the CA certificate) of this server, as a real CA names them in the certificates it issues
        private void AddRevocationAddresses(Org.BouncyCastle.X509.X509V3CertificateGenerator gen)
        {
            gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[]
            {
                new DistributionPoint(new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, CrlUrl))), null, null)
            }));
            gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new[]
            {
                new AccessDescription(AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, OcspUrl)),
                new AccessDescription(AccessDescription.IdADCAIssuers, new GeneralName(GeneralName.UniformResourceIdentifier, BaseUrl + "ca.cer"))
            }));
        }

        public void Revoke(X509Certificate2 cert)
        {
            lock (sync)
            {
                // The revocation time is the moment of this call, and the entry is keyed by serial
                // alone. Ocsp and Crl always report key compromise as the reason.
                revoked[new BigInteger(cert.SerialNumber, 16)] = DateTime.UtcNow;
            }
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(random, 2048));
            return gen.GenerateKeyPair();
        }

        private BcCert MakeCert(X509Name subject, AsymmetricKeyParameter publicKey, DateTime notBefore, int years, Action<Org.BouncyCastle.X509.X509V3CertificateGenerator> extensions,
            AsymmetricKeyParameter signKey = null, X509Name issuer = null)
        {
            Org.BouncyCastle.X509.X509V3CertificateGenerator gen = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            BigInteger serial = new BigInteger(120, random).Add(BigInteger.One);
            gen.SetSerialNumber(serial);
            gen.SetIssuerDN(issuer ?? caBc.SubjectDN);
            gen.SetSubjectDN(subject);
            gen.SetNotBefore(notBefore);
            gen.SetNotAfter(notBefore.AddYears(years));
            gen.SetPublicKey(publicKey);
            if (issuer == null)
            {
                gen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, X509ExtensionUtilities.CreateAuthorityKeyIdentifier(caBc));
                gen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, X509ExtensionUtilities.CreateSubjectKeyIdentifier(publicKey));
            }
            extensions(gen);
            BcCert cert = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signKey ?? caKey.Private, random));
            lock (sync)
            {
                issued.Add(serial);
            }
            return cert;
        }

        private byte[] ToPfx(BcCert cert, AsymmetricCipherKeyPair key, string password)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key.Private), new[] { new X509CertificateEntry(cert), new X509CertificateEntry(caBc) });
            MemoryStream ms = new MemoryStream();
            store.Save(ms, (password ?? "").ToCharArray(), random);
            return ms.ToArray();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                byte[] answer;
                if (path == "/tsa" && context.Request.HttpMethod == "POST")
                {
                    answer = TimeStamp(body.ToArray());
                    response.ContentType = "application/timestamp-reply";
                }
                else if (path.StartsWith("/ocsp"))
                {
                    string raw = context.Request.RawUrl;
                    byte[] request = context.Request.HttpMethod == "POST" ? body.ToArray()
                        : Convert.FromBase64String(Uri.UnescapeDataString(raw.Substring(raw.IndexOf("/ocsp/") + 6)));
                    answer = Ocsp(request);
                    response.ContentType = "application/ocsp-response";
                }
                else if (path == "/crl")
                {
                    answer = Crl();
                    response.ContentType = "application/pkix-crl";
                }
                else if (path == "/ca.cer")
                {
                    answer = caBc.GetEncoded();
                    response.ContentType = "application/pkix-cert";
                }
                else
                {
                    response.StatusCode = 404;
                    answer = new byte[0];
                }
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("PkiServer: " + ex);
                response.StatusCode = 400;
            }
            response.Close();
        }

        private byte[] TimeStamp(byte[] query)
        {
            TimeStampRequest request = new TimeStampRequest(query);
            TimeStampTokenGenerator tokenGen = new TimeStampTokenGenerator(tsaKey.Private, tsaBc, TspAlgorithms.Sha256, DefaultTsaPolicy);
            tokenGen.SetCertificates(CollectionUtilities.CreateStore(new List<BcCert> { tsaBc, caBc }));
            TimeStampResponseGenerator respGen = new TimeStampResponseGenerator(tokenGen, TspAlgorithms.Allowed);
            // Token serials count from 1 again in every instance.
            return respGen.Generate(request, BigInteger.ValueOf(Interlocked.Increment(ref tsaSerial)), DateTime.UtcNow).GetEncoded();
        }

        private byte[] Ocsp(byte[] query)
        {
            OcspReq request = new OcspReq(query);
            BasicOcspRespGenerator gen = new BasicOcspRespGenerator(new RespID(caBc.SubjectDN));
            DateTime now = DateTime.UtcNow;
            foreach (Req req in request.GetRequestList())
            {
                CertificateID id = req.GetCertID();
                CertificateStatus status = new UnknownStatus();
                lock (sync)
                {
                    // Serials this instance did not issue, and certificates of any other issuer,
                    // get unknown, never good.
                    if (id.MatchesIssuer(caBc) && revoked.TryGetValue(id.SerialNumber, out DateTime when))
                    {
                        status = new RevokedStatus(when, CrlReason.KeyCompromise);
                    }
                    else if (id.MatchesIssuer(caBc) && issued.Contains(id.SerialNumber))
                    {
                        status = CertificateStatus.Good;
                    }
                }
                gen.AddResponse(id, status, now, now.AddDays(1), null);
            }
            Asn1OctetString nonce = request.RequestExtensions?.GetExtension(OcspObjectIdentifiers.PkixOcspNonce)?.Value;
            if (nonce != null)
            {
                gen.SetResponseExtensions(new X509Extensions(new Dictionary<DerObjectIdentifier, Org.BouncyCastle.Asn1.X509.X509Extension>
                {
                    { OcspObjectIdentifiers.PkixOcspNonce, new Org.BouncyCastle.Asn1.X509.X509Extension(false, nonce) }
                }));
            }
            BasicOcspResp basic = gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caKey.Private, random), new[] { caBc }, now);
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
        }

        private byte[] Crl()
        {
            Org.BouncyCastle.X509.X509V2CrlGenerator gen = new Org.BouncyCastle.X509.X509V2CrlGenerator();
            DateTime now = DateTime.UtcNow;
            gen.SetIssuerDN(caBc.SubjectDN);
            gen.SetThisUpdate(now);
            gen.SetNextUpdate(now.AddDays(1));
            lock (sync)
            {
                foreach (KeyValuePair<BigInteger, DateTime> entry in revoked)
                {
                    gen.AddCrlEntry(entry.Key, entry.Value, CrlReason.KeyCompromise);
                }
            }
            gen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, X509ExtensionUtilities.CreateAuthorityKeyIdentifier(caBc));
            // CRL numbers also restart at 1 with each instance.
            gen.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(Interlocked.Increment(ref crlNumber))));
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caKey.Private, random)).GetEncoded();
        }
    }
}
