using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using System.Net;
using System.Net.Http;

namespace RENBERA.PDFSignerPlus.Utils
{
    /// <summary>
    /// Jeden sdílený HttpClient aplikace, s proxy z globálního nastavení.
    /// </summary>
    public static class CachedHttpClient
    {
        static HttpClient _client;

        public static HttpClient Get()
        {
            // Built once, on first use. Proxy settings are read only then, so later changes do not
            // reach this client.
            if (_client == null)
            {
                ProxySettingsVO proxy = Classes.GlobalSettings.GlobalSettings.Current.Get_Proxy();
                var handler = new HttpClientHandler() { UseProxy = proxy.Enable };
                if (proxy.Enable)
                {
                    handler.Proxy = new WebProxy(proxy.Host, proxy.Port);
                    if (proxy.AuthMode == ProxySettingsVO.eAuthType.BasicAuth)
                    {
                        // Credentials are set only for BasicAuth; other auth modes send none.
                        handler.Proxy.Credentials = new NetworkCredential(proxy.UserName, proxy.Password);
                    }
                }
                _client = new HttpClient(handler);
            }
            return _client;
        }
    }
}
