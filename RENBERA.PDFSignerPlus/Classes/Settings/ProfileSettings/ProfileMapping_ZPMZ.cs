/*
 * Converts the sign settings of a ZPMZ profile into either CAdES signing settings or
 * message-timestamper settings. The static constructor builds one hash algorithm table per target
 * type. Each mapping method copies only the timestamp flag and the hash algorithm, converting the
 * hash through the table that matches its target.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Cades.Settings;
using MTspSettings = RENBERA.Signing.Sign.MessageTimestamper.Settings.Settings;

using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    internal static class ProfileMapping_ZPMZ
    {
        /// <summary>
        /// Private table used only by the message-timestamper mapping. It is kept apart from
        /// HashAlgorithmMap because the two targets use different enum types.
        /// </summary>
        static TypeMapper<MTspSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm> HashAlgorithmMapForMTsp;
        public static TypeMapper<CadesSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm> HashAlgorithmMap;


        static ProfileMapping_ZPMZ()
        {
            //Global Map
            HashAlgorithmMapForMTsp = new TypeMapper<MTspSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm>();
            HashAlgorithmMap = new TypeMapper<CadesSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm>();
            Init_HashAlgorithm();
            Init_HashAlgorithmMTsp();
        }
        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA1, SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA256, SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA384, SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(CadesSettings.eHashAlgorithm.SHA512, SignSettingsVO.eHashAlgorithm.SHA512);
        }

        private static void Init_HashAlgorithmMTsp()
        {
            HashAlgorithmMapForMTsp.Add(MTspSettings.eHashAlgorithm.SHA1, SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMapForMTsp.Add(MTspSettings.eHashAlgorithm.SHA256, SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMapForMTsp.Add(MTspSettings.eHashAlgorithm.SHA384, SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMapForMTsp.Add(MTspSettings.eHashAlgorithm.SHA512, SignSettingsVO.eHashAlgorithm.SHA512);
        }


        /// <summary>
        /// The name carries an MTsp suffix because C# cannot overload on return type alone, and the
        /// CAdES version already takes just a profile. The call below picks the MTspSettings
        /// overload by the type of its second argument.
        /// </summary>
        public static MTspSettings MapProfileTo_SignSettingsMTsp(ProfileZPMZVO profile)
        {
            return MapProfileTo_SignSettings(profile, new MTspSettings());
        }
        /// <summary>
        /// Sets only IncludeTSP and HashAlgorithm and leaves the other properties of settings as
        /// passed; settings.TSP_Settings must already exist.
        /// </summary>
        public static MTspSettings MapProfileTo_SignSettings(ProfileZPMZVO profile, MTspSettings settings)
        {
            SignSettingsVO cnv = profile.SignSettings;
            settings.TSP_Settings.IncludeTSP = cnv.TSP_Settings.IncludeTSP;

            settings.HashAlgorithm = HashAlgorithmMapForMTsp.MapByValue(cnv.HashAlgorithm);

            return settings;
        }



        public static CadesSettings MapProfileTo_SignSettings(ProfileZPMZVO profile)
        {
            return MapProfileTo_SignSettings(profile, new CadesSettings());
        }
        /// <summary>
        /// Copies the same two fields as the timestamper version, but the hash goes through
        /// HashAlgorithmMap into the CAdES enum.
        /// </summary>
        public static CadesSettings MapProfileTo_SignSettings(ProfileZPMZVO profile, CadesSettings settings)
        {
            SignSettingsVO cnv = profile.SignSettings;
            
            settings.TSP_Settings.IncludeTSP = cnv.TSP_Settings.IncludeTSP;
            settings.HashAlgorithm = HashAlgorithmMap.MapByValue(cnv.HashAlgorithm);

            return settings;
        }
    }



} 
