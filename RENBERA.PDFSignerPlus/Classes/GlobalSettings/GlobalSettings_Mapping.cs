/*
 * Translates the application's stored proxy settings into the proxy settings types of two signing
 * libraries. Each target library has its own auth-mode enum, so the static constructor fills
 * lookup tables from the stored eAuthType to each of them. The two Map overloads copy the plain
 * fields directly and pass the auth mode through the matching table. The compile-time type of the
 * destination decides which overload runs.
 */
using RENBERA.Signing.PDF.Settings;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.GlobalSettings
{
    public static class GlobalSettings_Mapping
    {
        /// <summary>
        /// Lookup tables filled once in the static constructor, before any Map call can use them;
        /// each one covers both eAuthType values.
        /// </summary>
        private static TypeMapper<ProxySettingsVO.eAuthType, ProxySettings.eAuthMode> _PAdES_proxyAuthTypeMap = new TypeMapper<ProxySettingsVO.eAuthType, ProxySettings.eAuthMode>();
        private static TypeMapper<ProxySettingsVO.eAuthType, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode> _Common_proxyAuthTypeMap = new TypeMapper<ProxySettingsVO.eAuthType, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode>();
        private static TypeMapper<ProxySettingsVO.eAuthType, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode> _ASIC_proxyAuthTypeMap = new TypeMapper<ProxySettingsVO.eAuthType, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode>();

        static GlobalSettings_Mapping()
        {
            Init_PAdES_ProxyAuthType();
            Init_CAdES_ProxyAuthType();
            Init_ASIC_ProxyAuthType();
        }

        private static void Init_PAdES_ProxyAuthType()
        {
            _PAdES_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.NoAuth, ProxySettings.eAuthMode.NoAuth);
            _PAdES_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.BasicAuth, ProxySettings.eAuthMode.BasicAuth);
        }

        private static void Init_CAdES_ProxyAuthType()
        {
            // The common library names basic authentication Basic, while the PDF library names it
            // BasicAuth.
            _Common_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.NoAuth, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode.NoAuth);
            _Common_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.BasicAuth, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode.Basic);
        }

        private static void Init_ASIC_ProxyAuthType()
        {
            _ASIC_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.NoAuth, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode.NoAuth);
            _ASIC_proxyAuthTypeMap.Add(ProxySettingsVO.eAuthType.BasicAuth, RENBERA.Signing.Sign.Common.Settings.ProxySettings.eAuthMode.Basic);
        }

        /// <summary>
        /// Writes into an existing destination object instead of creating one, so destination
        /// fields not listed here keep their previous values.
        /// </summary>
        public static void Map(ProxySettingsVO from, ProxySettings to)
        {
            to.Enable = from.Enable;
            to.UserName = from.UserName;
            to.Password = from.Password;
            to.Port = from.Port;
            to.Host = from.Host;
            // Both eAuthType values are registered, so BasicAuth, for example, becomes
            // ProxySettings.eAuthMode.BasicAuth.
            to.AuthMode = _PAdES_proxyAuthTypeMap.MapByKey(from.AuthMode);
        }

        public static void Map(ProxySettingsVO from, RENBERA.Signing.Sign.Common.Settings.ProxySettings to)
        {
            to.Enable = from.Enable;
            to.UserName = from.UserName;
            to.Password = from.Password;
            to.Port = from.Port;
            to.Host = from.Host;
            to.AuthMode = _Common_proxyAuthTypeMap.MapByKey(from.AuthMode);
        }
    }


}
