/*
 * Converts an ASiC signing profile into the library's ASICSettings. It copies the timestamp flag
 * and translates the hash algorithm and the signature type. Both maps are created and filled in
 * the static constructor. Each has the library enum as its first type argument, so the mapping
 * method reads them with MapByValue. The one-argument overload starts from a new ASICSettings, and
 * the two-argument one changes the given object in place and returns it.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.ASIC.Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// Converting ASiC profiles to signing library settings
    /// </summary>
    internal static class ProfileMapping_ASIC
    {
        public static TypeMapper<ASICSettings.eHashAlgorithm, ASIC.SignSettingsVO.eHashAlgorithm> MapHashAlgorithm;
        /// <summary>
        /// Only CAdES and XAdES are entered, pairing the library's SignatureType with the profile's
        /// eASiCEType of the same name.
        /// </summary>
        public static TypeMapper<SignatureType, ASIC.SignSettingsVO.eASiCEType> MapAsiceType;

        #region INIT

        static ProfileMapping_ASIC()
        {
            // Both maps are assigned before the Init_ calls, because those methods call Add on the
            // fields directly.
            MapHashAlgorithm = new TypeMapper<ASICSettings.eHashAlgorithm, ASIC.SignSettingsVO.eHashAlgorithm>();
            MapAsiceType = new TypeMapper<SignatureType, ASIC.SignSettingsVO.eASiCEType>();

            Init_HashAlgorithm();
            Init_MapAsiceType();
        }

        private static void Init_HashAlgorithm()
        {
            MapHashAlgorithm.Add(ASICSettings.eHashAlgorithm.SHA1, ASIC.SignSettingsVO.eHashAlgorithm.SHA1);
            MapHashAlgorithm.Add(ASICSettings.eHashAlgorithm.SHA256, ASIC.SignSettingsVO.eHashAlgorithm.SHA256);
            MapHashAlgorithm.Add(ASICSettings.eHashAlgorithm.SHA384, ASIC.SignSettingsVO.eHashAlgorithm.SHA384);
            MapHashAlgorithm.Add(ASICSettings.eHashAlgorithm.SHA512, ASIC.SignSettingsVO.eHashAlgorithm.SHA512);
        }

        private static void Init_MapAsiceType()
        {
            MapAsiceType.Add(SignatureType.CAdES, ASIC.SignSettingsVO.eASiCEType.CAdES);
            MapAsiceType.Add(SignatureType.XAdES, ASIC.SignSettingsVO.eASiCEType.XAdES);
        }

        #endregion INIT

        /// <summary>
        /// Map RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC.ProfileASICVO =>
        /// To RENBERA.Signing.Sign.ASIC.Settings.ASICSettings
        /// </summary>
        /// <param name="profile">Input profile</param>
        /// <returns></returns>
        public static ASICSettings MapProfileTo_SignSettings(ASIC.ProfileASICVO profile)
        {
            return MapProfileTo_SignSettings(profile, new ASICSettings());
        }

        /// <summary>
        /// profile.SignSettings and settings.TSP_Settings are dereferenced without checks. Fields
        /// not assigned here keep their previous values.
        /// </summary>
        public static ASICSettings MapProfileTo_SignSettings(ASIC.ProfileASICVO profile, ASICSettings settings)
        {
            var sig = profile.SignSettings;
            // This default is overwritten by the MapAsiceType lookup below, so the returned
            // ASICType comes from the profile's ASiCESigType.
            settings.ASICType = SignatureType.XAdES; // DEFAULT

            settings.TSP_Settings.IncludeTSP = sig.TSP_Settings.IncludeTSP;

            settings.HashAlgorithm = MapHashAlgorithm.MapByValue(sig.HashAlgorithm);
            // For example, profile CAdES becomes SignatureType.CAdES.
            settings.ASICType = MapAsiceType.MapByValue(sig.ASiCESigType);

            return settings;
        }
    }
}
