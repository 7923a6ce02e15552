/*
 * Shared box for the profile data, so that replacing Data reaches every holder of the wrapper.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;


namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    public class ProfileSettingsWraper
    {
        public ProfilesSettingsVO Data = new ProfilesSettingsVO();
    }
} 
