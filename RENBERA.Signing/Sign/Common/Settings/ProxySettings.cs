/*
 * Holds, in public fields only, the proxy that outbound timestamp traffic uses;
 * ProxyConfiguration.SetProxy reads it when a request is sent.
 */
namespace RENBERA.Signing.Sign.Common.Settings
{
    public class ProxySettings
    {
        public enum eAuthMode
        {
            NoAuth,
            Basic
        }

        public bool Enable;
        public string Host;
        public int Port;
        public string Password;
        public string UserName;
        public eAuthMode AuthMode;

        public ProxySettings()
        {
        }

        /// <summary>
        /// Copies field by field; strings are immutable, so the copy shares no mutable state with
        /// data.
        /// </summary>
        public ProxySettings(ProxySettings data)
        {
            Enable = data.Enable;
            Port = data.Port;
            Host = data.Host;
            Password = data.Password;
            UserName = data.UserName;
            AuthMode = data.AuthMode;
        }
    }
}
