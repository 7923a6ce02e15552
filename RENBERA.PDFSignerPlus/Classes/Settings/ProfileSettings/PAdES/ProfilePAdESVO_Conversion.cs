using RENBERA.Signing.PDF.Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    /// <summary>
    /// profile.GetConversionToSignSettings().GetSignSettings_FromProfile() - převod PAdES profilu na nastavení knihovny
    /// </summary>
    public static class ProfilePAdESVO_Conversion
    {
        /// <summary>
        /// Entry point for turning a PAdES profile into the signing library's SignSettings. The
        /// actual conversion lives in SettingsManager.GetSignSettings_FromProfile.
        /// </summary>
        public static ConversionToSignSettings GetConversionToSignSettings(this ProfilePAdESVO profile)
        {
            return new ConversionToSignSettings(profile);
        }

        /// <summary>
        /// Keeps only the profile reference. Each GetSignSettings_FromProfile call converts the
        /// profile's current state again.
        /// </summary>
        public class ConversionToSignSettings
        {
            readonly ProfilePAdESVO _profile;

            public ConversionToSignSettings(ProfilePAdESVO profile)
            {
                _profile = profile;
            }

            public SignSettings GetSignSettings_FromProfile()
            {
                return SettingsManager.GetSignSettings_FromProfile(_profile);
            }
        }
    }
}
