/*
 * Classifies a signature profile settings object into one ProfileType and turns that type into a
 * short display name. GetProfileType tests the runtime type of the object against the six profile
 * classes. It hands each match to a per-format helper, which reads the timestamp options and, for
 * ASiC, the inner signature format. GetProfileTypeName runs that classification and looks the
 * result up in a one-way map that the static constructor fills once. A null or unrecognised object
 * classifies as None.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    public static class ProfileHelper
    {
        /// <summary>
        /// Every member has an entry in Init_MapProfileType, and a new member needs one added there
        /// too, because GetProfileTypeName looks each classified value up in that map.
        /// </summary>
        public enum ProfileType
        {
            None = 0,
            PAdES_BES,
            PAdES_T,
            PAdES_LT,
            CAdES_BES,
            CAdES_T,
            XAdES_BES,
            XAdES_T,
            ASiCE_XAdES_BES,
            ASiCE_XAdES_T,
            ASiCE_CAdES_BES,
            ASiCE_CAdES_T,
            ABOK,
            ZPMZ
        };

        /// <summary>
        /// Static field initializers run before this body, so _mapProfileType already exists when
        /// Init_MapProfileType fills it, and the map is complete before any public method runs.
        /// </summary>
        static ProfileHelper()
        {
            Init_MapProfileType();
        }

        private static readonly TypeMapperOneWay<ProfileType, string> _mapProfileType = new TypeMapperOneWay<ProfileType, string>();

        /// <summary>
        /// Several types share one name: XAdES_BES and XAdES_T both give "XAdES", and all four
        /// ASiC-E types give "ASICE". The name alone therefore cannot be turned back into a
        /// ProfileType.
        /// </summary>
        private static void Init_MapProfileType()
        {
            _mapProfileType.Add(ProfileType.None, "[Nelze určit]");

            _mapProfileType.Add(ProfileType.PAdES_BES, "PAdES-B");
            _mapProfileType.Add(ProfileType.PAdES_T, "PAdES-T");
            _mapProfileType.Add(ProfileType.PAdES_LT, "PAdES-LT");

            _mapProfileType.Add(ProfileType.XAdES_BES, "XAdES");
            _mapProfileType.Add(ProfileType.XAdES_T, "XAdES");

            _mapProfileType.Add(ProfileType.CAdES_BES, "CAdES");
            _mapProfileType.Add(ProfileType.CAdES_T, "CAdES");

            _mapProfileType.Add(ProfileType.ASiCE_CAdES_BES, "ASICE");
            _mapProfileType.Add(ProfileType.ASiCE_CAdES_T, "ASICE");

            _mapProfileType.Add(ProfileType.ASiCE_XAdES_BES, "ASICE");
            _mapProfileType.Add(ProfileType.ASiCE_XAdES_T, "ASICE");

            _mapProfileType.Add(ProfileType.ABOK, "ABOK");

            _mapProfileType.Add(ProfileType.ZPMZ, "ZPMZ");
        }


        /// <summary>
        /// Each is test fails on null, so null falls through every branch to None, as does an
        /// object of any other type.
        /// </summary>
        public static ProfileType GetProfileType(object profileSettings)
        {
            if (profileSettings is ProfilePAdESVO profilePAdESVO)
            {
                //PAdES PROFILE
                return GetPAdESProfileTypeName(profilePAdESVO);
            }
            if (profileSettings is ProfileXAdESVO profileXAdESVO)
            {
                //XAdES PROFILE
                return GetXAdESProfileTypeName(profileXAdESVO);
            }
            if (profileSettings is ProfileASICVO profileASICVO)
            {
                //ASIC PROFILE
                return GetASICProfileTypeName(profileASICVO);
            }
            if (profileSettings is ProfileCAdESVO profileCAdESVO)
            {
                //CAdES PROFILE
                return GetCAdESProfileTypeName(profileCAdESVO);
            }
            if (profileSettings is ProfileABOKVO profileABOKVO)
            {
                //ABOK PROFILE
                return GetABOKProfileTypeName(profileABOKVO);
            }
            if (profileSettings is ProfileZPMZVO profileZPMZVO)
            {
                //ZPMZ PROFILE
                return GetZPMZProfileTypeName(profileZPMZVO);
            }

            return ProfileType.None;
        }

        public static string GetProfileTypeName(object profileSettings)
        {
            ProfileType profType = GetProfileType(profileSettings);
            return _mapProfileType.MapByKey(profType);
        }

        private static ProfileType GetPAdESProfileTypeName(ProfilePAdESVO profile)
        {
            var signSettings = profile.SignSettings;

            // AddValidationData is read only when a timestamp is included. IncludeTSP false gives
            // PAdES_BES whatever AddValidationData holds; true with AddValidationData true gives
            // PAdES_LT; true with it false gives PAdES_T.
            if (signSettings.TSP_Settings.IncludeTSP)
            {
                if (signSettings.TSP_Settings.AddValidationData)
                {
                    return ProfileType.PAdES_LT;
                }
                return ProfileType.PAdES_T;
            }
            return ProfileType.PAdES_BES;
        }

        private static ProfileType GetCAdESProfileTypeName(ProfileCAdESVO profile)
        {
            // A timestamp turns the basic profile into its _T variant, and CAdES has no LT level
            // here.
            if (profile.SignSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.CAdES_T;
            }
            return ProfileType.CAdES_BES;
        }

        private static ProfileType GetZPMZProfileTypeName(ProfileZPMZVO profile)
        {
            // The result does not depend on any setting in the profile, and the same holds for
            // ABOK.
            return ProfileType.ZPMZ;
        }

        private static ProfileType GetASICProfileTypeName(ProfileASICVO profile)
        {
            var signSettings = profile.SignSettings;

            // The four checks cover each pairing of inner format, CAdES or XAdES, with IncludeTSP.
            // For example, XAdES with a timestamp reaches the fourth check and returns
            // ASiCE_XAdES_T. Any other ASiCESigType value fails all four and ends as None.
            if (signSettings.ASiCESigType == ASIC.SignSettingsVO.eASiCEType.CAdES && !signSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.ASiCE_CAdES_BES;
            }

            if (signSettings.ASiCESigType == ASIC.SignSettingsVO.eASiCEType.CAdES && signSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.ASiCE_CAdES_T;
            }

            if (signSettings.ASiCESigType == ASIC.SignSettingsVO.eASiCEType.XAdES && !signSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.ASiCE_XAdES_BES;
            }

            if (signSettings.ASiCESigType == ASIC.SignSettingsVO.eASiCEType.XAdES && signSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.ASiCE_XAdES_T;
            }

            return ProfileType.None;
        }

        private static ProfileType GetXAdESProfileTypeName(ProfileXAdESVO profile)
        {
            // Same rule as CAdES: IncludeTSP true gives XAdES_T, otherwise XAdES_BES.
            if (profile.SignSettings.TSP_Settings.IncludeTSP)
            {
                return ProfileType.XAdES_T;
            }
            return ProfileType.XAdES_BES;
        }

        private static ProfileType GetABOKProfileTypeName(ProfileABOKVO profile)
        {
            return ProfileType.ABOK;
        }
    }
}
