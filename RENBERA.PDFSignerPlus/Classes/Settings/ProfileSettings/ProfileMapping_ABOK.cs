/*
 * Converts an ABOK signing profile into the library's CadesSettings, setting only the timestamp
 * flag and the hash algorithm. The static constructor creates the hash-algorithm map and fills it
 * before MapProfileTo_SignSettings can read it. The one-argument overload starts from a new
 * CadesSettings, while the two-argument one writes into the object it is given and returns it.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Cades.Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// Converting ABOK profiles to signing library settings
    /// </summary>
    internal static class ProfileMapping_ABOK
    {
        /// <summary>
        /// The library enum comes first and the profile enum second, so lookups from a profile
        /// value use MapByValue.
        /// </summary>
        public static TypeMapper<CadesSettings.eHashAlgorithm, ABOK.SignSettingsVO.eHashAlgorithm> HashAlgorithmMap;

        #region INIT

        static ProfileMapping_ABOK()
        {
            // Must be assigned before Init_HashAlgorithm, which calls Add on this field.
            HashAlgorithmMap = new TypeMapper<CadesSettings.eHashAlgorithm, ABOK.SignSettingsVO.eHashAlgorithm>();

            Init_HashAlgorithm();
        }

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA1, ABOK.SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA256, ABOK.SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA384, ABOK.SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA512, ABOK.SignSettingsVO.eHashAlgorithm.SHA512);
        }

        #endregion INIT

        /// <summary>
        /// Map RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK.ProfileABOKVO =>
        /// To RENBERA.Signing.Sign.Cades.Settings.CadesSettings
        /// </summary>
        /// <param name="profile">Input profile</param>
        /// <returns></returns>
        public static CadesSettings MapProfileTo_SignSettings(ABOK.ProfileABOKVO profile)
        {
            return MapProfileTo_SignSettings(profile, new CadesSettings());
        }

        /// <summary>
        /// Every field other than TSP_Settings.IncludeTSP and HashAlgorithm keeps whatever value
        /// the passed settings already had.
        /// </summary>
        public static CadesSettings MapProfileTo_SignSettings(ABOK.ProfileABOKVO profile, CadesSettings settings)
        {
            var sig = profile.SignSettings;

            settings.TSP_Settings.IncludeTSP = false; // Not used in ABOK, so as standard its off

            // For example, profile SHA512 becomes CadesSettings.eHashAlgorithm.SHA512.
            settings.HashAlgorithm = HashAlgorithmMap.MapByValue(sig.HashAlgorithm);

            return settings;
        }
    }
}
