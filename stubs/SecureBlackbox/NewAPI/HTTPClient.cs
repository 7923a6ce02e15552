// Stand-in for SecureBlackbox (not available here): new-API HTTP client and proxy settings
// (nsoftware.SecureBlackbox.HTTPClient, ProxySettings), handing on to System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.SecureBlackbox
{
    public enum ProxyTypes
    {
        cptNone,
        cptSOCKS4,
        cptSOCKS5,
        cptWebTunnel,
        cptHTTP,
    }

    public enum ProxyAuthTypes
    {
        patNoAuthentication,
        patBasic,
        patDigest,
        patNTLM,
    }

    public class ProxySettings
    {
        public ProxyTypes ProxyType { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public ProxyAuthTypes Authentication { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>Handler .NET s nastavenou proxy.</summary>
        internal SocketsHttpHandler CreateHandler()
        {
            var handler = new SocketsHttpHandler { UseProxy = ProxyType == ProxyTypes.cptHTTP };
            if (handler.UseProxy)
            {
                handler.Proxy = new WebProxy(Address, Port)
                {
                    Credentials = Authentication == ProxyAuthTypes.patBasic ? new NetworkCredential(Username, Password) : null,
                };
            }
            return handler;
        }
    }

    public class StringNameValuePair
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public StringNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class HTTPClientHeadersPreparedEventArgs : EventArgs
    {
    }

    public class HTTPClient : IDisposable
    {
        public ProxySettings Proxy { get; } = new ProxySettings();

        /// <summary>Certifikáty pro klientskou autentizaci TLS.</summary>
        public CertificateList TLSClientChain { get; } = new CertificateList();

        public List<StringNameValuePair> RequestHeaders { get; } = new List<StringNameValuePair>();

        /// <summary>Vyvolá se před každým požadavkem; obsluha doplní RequestHeaders.</summary>
        public event EventHandler<HTTPClientHeadersPreparedEventArgs> OnHeadersPrepared;

        public int StatusCode { get; private set; }

        public byte[] OutputBytes { get; private set; }

        /// <summary>POST; chybový stav HTTP nevyhazuje (viz StatusCode).</summary>
        public void PostBytes(string url, byte[] body)
        {
            SocketsHttpHandler handler = Proxy.CreateHandler();
            if (TLSClientChain.Count > 0)
                handler.SslOptions.ClientCertificates = new X509CertificateCollection(TLSClientChain.Select(x => x.X509).ToArray());

            OnHeadersPrepared?.Invoke(this, new HTTPClientHeadersPreparedEventArgs());

            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
            foreach (StringNameValuePair header in RequestHeaders)
            {
                if (header.Name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                else
                    request.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }

            using (var client = new HttpClient(handler))
            using (HttpResponseMessage response = client.Send(request))
            {
                StatusCode = (int)response.StatusCode;
                OutputBytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            }
        }

        public void Dispose()
        {
        }
    }
}
