/*
 * Converts a CAdES signing profile into the library's CadesSettings, copying the timestamp flag
 * and translating the hash algorithm. The static constructor creates and fills the hash map before
 * MapProfileTo_SignSettings reads it with MapByValue, since the library enum is the map's first
 * type argument. The one-argument overload starts from a new CadesSettings. The two-argument one
 * writes into the given object and returns it, leaving its other fields as they were.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Cades.Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// Converting CAdES profiles to signing library settings
    /// </summary>
    internal static class ProfileMapping_CAdES
    {
        public static TypeMapper<CadesSettings.eHashAlgorithm, CAdES.SignSettingsVO.eHashAlgorithm> HashAlgorithmMap;

        #region INIT

        static ProfileMapping_CAdES()
        {
            // Must be assigned before Init_HashAlgorithm, which calls Add on this field.
            HashAlgorithmMap = new TypeMapper<CadesSettings.eHashAlgorithm, CAdES.SignSettingsVO.eHashAlgorithm>();

            Init_HashAlgorithm();
        }

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA1, CAdES.SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA256, CAdES.SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA384, CAdES.SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA512, CAdES.SignSettingsVO.eHashAlgorithm.SHA512);
        }

        #endregion INIT

        /// <summary>
        /// Map RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES.ProfileCAdESVO =>
        /// To RENBERA.Signing.Sign.Cades.Settings.CadesSettings
        /// </summary>
        /// <param name="profile">Input profile</param>
        /// <returns></returns>
        public static CadesSettings MapProfileTo_SignSettings(CAdES.ProfileCAdESVO profile)
        {
            return MapProfileTo_SignSettings(profile, new CadesSettings());
        }

        public static CadesSettings MapProfileTo_SignSettings(CAdES.ProfileCAdESVO profile, CadesSettings settings)
        {
            var sig = profile.SignSettings;

            // Unlike the ABOK mapping, which always turns timestamps off, this takes the flag from
            // the profile.
            settings.TSP_Settings.IncludeTSP = sig.TSP_Settings.IncludeTSP;

            // For example, profile SHA384 becomes CadesSettings.eHashAlgorithm.SHA384.
            settings.HashAlgorithm = HashAlgorithmMap.MapByValue(sig.HashAlgorithm);

            return settings;
        }
    }
}
