// Stand-in for SecureBlackbox (not available here): old-API HTTP time-stamp client (SBHTTPTSPClient) - RFC 3161 request
// (System.Security.Cryptography.Pkcs) posted with HttpClient (proxy, basic authentication, client certificate).
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using nsoftware.SecureBlackbox;
using SBBaseClasses;
using SBPAdES;
using SBX509;

namespace SBHTTPTSPClient
{
    public class TElHTTPTSPClient
    {
        public string URL { get; set; }
        public int HashAlgorithm { get; set; } = TElPDFAdvancedPublicKeySecurityHandler.SB_ALGORITHM_DGST_SHA256;
        /// <summary>OID požadované politiky razítka, nebo prázdné.</summary>
        public string TSAPolicy { get; set; }
        public string RequestUserName { get; set; }
        public string RequestPassword { get; set; }
        public TElX509Certificate ClientCertificate { get; set; }
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }

        internal Rfc3161TimestampToken Timestamp(byte[] data)
        {
            var request = Rfc3161TimestampRequest.CreateFromData(data, new HashAlgorithmName(TElPDFAdvancedPublicKeySecurityHandler.HashName(HashAlgorithm)),
                string.IsNullOrEmpty(TSAPolicy) ? null : new Oid(TSAPolicy), RandomNumberGenerator.GetBytes(8), true);
            var handler = new HttpClientHandler();
            if (!string.IsNullOrEmpty(ProxyAddress))
            {
                handler.Proxy = new WebProxy(ProxyAddress, ProxyPort);
                if (!string.IsNullOrEmpty(ProxyUserName))
                    handler.Proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
            }
            if (ClientCertificate != null)
                handler.ClientCertificates.Add(ClientCertificate.X509);
            try
            {
                using (var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
                {
                    var content = new ByteArrayContent(request.Encode());
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
                    var message = new HttpRequestMessage(HttpMethod.Post, URL) { Content = content };
                    if (!string.IsNullOrEmpty(RequestUserName))
                        message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(RequestUserName + ":" + RequestPassword)));
                    HttpResponseMessage response = http.Send(message);
                    byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode)
                        throw new ESecureBlackboxError(SecureBlackboxException.ErrorTSP, "TSA " + URL + " answered " + (int)response.StatusCode);
                    return request.ProcessResponse(body, out _);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is CryptographicException || ex is System.Threading.Tasks.TaskCanceledException)
            {
                throw new ESecureBlackboxError(SecureBlackboxException.ErrorTSP, "Time-stamp from " + URL + " failed: " + ex.Message, ex);
            }
        }
    }
}
