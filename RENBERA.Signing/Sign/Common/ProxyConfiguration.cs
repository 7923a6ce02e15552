/*
 * Copies a ProxySettings object onto a SecureBlackbox proxy object, so that the timestamping
 * component and the HTTP client route through the same configured proxy. Callers pass the
 * component's own Proxy property first and the configured settings second.
 */
using RENBERA.Signing.Sign.Common.Settings;
using nsoftware.SecureBlackbox;
using static RENBERA.Signing.Sign.Common.Settings.ProxySettings;
using static RENBERA.Signing.Sign.Common.Settings.TSP_Settings;

namespace RENBERA.Signing.Sign.Common
{
    public static class ProxyConfiguration
    {
        public static void SetProxy(nsoftware.SecureBlackbox.ProxySettings proxy, Settings.ProxySettings _settings)
        {
            // A null target is traced and skipped, and the component keeps its own proxy defaults.
            if (proxy == null)
            {
                System.Diagnostics.Trace.WriteLine("Proxy is empty");
                return;
            }

            if (_settings.Enable == true)
            {
                proxy.ProxyType = ProxyTypes.cptHTTP;
                proxy.Address = _settings.Host;
                proxy.Port = _settings.Port;
                // Any AuthMode other than Basic turns authentication off, even when UserName and
                // Password are filled in.
                if (_settings.AuthMode == eAuthMode.Basic)
                {
                    proxy.Authentication = ProxyAuthTypes.patBasic;
                    proxy.Username = _settings.UserName;
                    proxy.Password = _settings.Password;
                }
                else
                {
                    proxy.Authentication = ProxyAuthTypes.patNoAuthentication;
                }
            }
            else
            {
                // When the proxy is disabled, only the proxy type is reset; host, port and
                // credentials already on the target are left as they were.
                proxy.ProxyType = ProxyTypes.cptNone;
            }
        }
    }
}
