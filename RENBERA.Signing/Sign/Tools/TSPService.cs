/*
 * Posts an encoded timestamp request to a timestamp authority over HTTP and returns the raw
 * response body. Each Send creates its own HTTPClient, applies the stored proxy settings,
 * registers a header hook, posts, and checks the status before reading the output. The three
 * overloads differ only in authentication: none, a Basic Authorization header, or a client
 * certificate added to the TLS chain.
 */
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Common.Settings;
using nsoftware.SecureBlackbox;
using System;
using System.Text;

namespace RENBERA.Signing.Sign.Tools
{
    public class TSPService
    {
        private Common.Settings.ProxySettings _proxy;

        /// <summary>
        /// The proxy settings are kept by reference and read on every Send, so later edits to the
        /// same object take effect.
        /// </summary>
        public TSPService(Common.Settings.ProxySettings proxy)
        {
            _proxy = proxy;
        }

        public byte[] Send(string url, byte[] tspData)
        {
            byte[] rersult = default;
            using (HTTPClient http = new HTTPClient())
            {
                ProxyConfiguration.SetProxy(http.Proxy,_proxy);
                Set_HeaderPrepared(http);

                http.PostBytes(url, tspData);

                Check_Successfull_Response(http);
                rersult = http.OutputBytes;
            }
            return rersult;
        }

        public byte[] Send(string url, byte[] tspData, string login, string password)
        {
            byte[] rersult = default;
            using (HTTPClient http = new HTTPClient())
            {
                ProxyConfiguration.SetProxy(http.Proxy, _proxy);
                Set_HeaderPrepared(http,login, password);

                http.PostBytes(url, tspData);

                Check_Successfull_Response(http);

                rersult = http.OutputBytes;
            }
            return rersult;
        }

        public byte[] Send(string url, byte[] tspData, Certificate tsaAuthCert)
        {
            byte[] rersult = default;
            using (HTTPClient http = new HTTPClient())
            {
                ProxyConfiguration.SetProxy(http.Proxy, _proxy);
                Set_HeaderPrepared(http);                

                // The certificate is offered as the TLS client certificate; no Authorization
                // header is sent in this overload.
                http.TLSClientChain.Add(tsaAuthCert);
                 
                http.PostBytes(url, tspData);

                Check_Successfull_Response(http);
                rersult = http.OutputBytes;
            }
            return rersult;
        }


        private void Set_HeaderPrepared(HTTPClient hc)
        {
            // The header is added from the OnHeadersPrepared event, so it lands on the request
            // that PostBytes builds.
            hc.OnHeadersPrepared += (sender, hea) =>
            {
                hc.RequestHeaders.Add(new StringNameValuePair("Content-Type", "application/timestamp-query"));
            };
        }

        private void Set_HeaderPrepared(HTTPClient hc, string login, string password)
        {
            hc.OnHeadersPrepared += (sender, hea) =>
            {
                HTTPClient httpClient = sender as HTTPClient;
                // For example, login "a" and password "b" give "a:b", which is sent as "Basic
                // YTpi". ASCII encoding turns non-ASCII characters into '?'.
                string _base64 = "Basic " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes(login + ":" + password));
                httpClient.RequestHeaders.Add(new StringNameValuePair("Authorization", _base64));
                httpClient.RequestHeaders.Add(new StringNameValuePair("Content-Type", "application/timestamp-query"));

            };
        }

        private void Check_Successfull_Response(HTTPClient hc)
        {
            // Any status of 300 or above, including redirects, throws with the status code and the
            // body read as UTF-8; a 2xx response passes through.
            if (hc.StatusCode >= 300)
            {
                string _response = Encoding.UTF8.GetString(hc.OutputBytes);

                throw new Exception(String.Format("RequestFail statuscode:{0}   content\"{1}\"", hc.StatusCode, _response));
            }
        }
    }
}
