/*
 * Translates the enum choices stored in an XAdES profile's sign settings into the settings object
 * used for XAdES signing. The static constructor builds three lookup tables once: hash algorithm,
 * canonicalization method and signature kind. MapProfileTo_SignSettings then converts each profile
 * value through MapByValue, which takes the profile-side value and returns the signing-side one.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Xades;
using RENBERA.Signing.Sign.Xades.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    internal class ProfileMapping_XAdES
    {
        /// <summary>
        /// Pairs each signing-side hash algorithm with the profile-side value of the same name, and
        /// is filled with the four SHA entries in Init_HashAlgorithm.
        /// </summary>
        public static TypeMapper<XAdESSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm> HashAlgorithmMap;

        public static TypeMapper<eCanonizationMethod, SignSettingsVO.eCanonizationMethod> CanonizationMethodMap;
        public static TypeMapper<eSignKind, SignSettingsVO.eSignKind> SignKindMap;

        /// <summary>
        /// The tables are created before the Init methods run because each Init method calls Add on
        /// its table and would hit a null field otherwise.
        /// </summary>
        static ProfileMapping_XAdES()
        {
            //Global Map
            HashAlgorithmMap = new TypeMapper<XAdESSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm>();
            CanonizationMethodMap = new TypeMapper<eCanonizationMethod, SignSettingsVO.eCanonizationMethod>();
            SignKindMap = new TypeMapper<eSignKind, SignSettingsVO.eSignKind>();
            Init_HashAlgorithm();
            
            Init_CanonizationMethod();
            Init_SignKind();
        }

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(XAdESSettings.eHashAlgorithm.SHA1, SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(XAdESSettings.eHashAlgorithm.SHA256, SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(XAdESSettings.eHashAlgorithm.SHA384, SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(XAdESSettings.eHashAlgorithm.SHA512, SignSettingsVO.eHashAlgorithm.SHA512);
        }



        private static void Init_CanonizationMethod()
        {
            CanonizationMethodMap.Add(eCanonizationMethod.Canonical, SignSettingsVO.eCanonizationMethod.Canonical);
            CanonizationMethodMap.Add(eCanonizationMethod.CanonicalExclusive, SignSettingsVO.eCanonizationMethod.CanonicalExclusive);
            CanonizationMethodMap.Add(eCanonizationMethod.CanonicalExclusiveWithComments, SignSettingsVO.eCanonizationMethod.CanonicalExclusiveWithComments);
            CanonizationMethodMap.Add(eCanonizationMethod.CanonicalMinimal, SignSettingsVO.eCanonizationMethod.CanonicalMinimal);
            CanonizationMethodMap.Add(eCanonizationMethod.CanonicalWithComments, SignSettingsVO.eCanonizationMethod.CanonicalWithComments);
            CanonizationMethodMap.Add(eCanonizationMethod.CanonicalWithComments_1_1, SignSettingsVO.eCanonizationMethod.CanonicalWithComments_1_1);
            CanonizationMethodMap.Add(eCanonizationMethod.Canonical_1_1, SignSettingsVO.eCanonizationMethod.Canonical_1_1);
            // None is mapped too. Profiles loaded from file have None replaced by Canonical in
            // ProfileSettings, but a None set in code still converts.
            CanonizationMethodMap.Add(eCanonizationMethod.None, SignSettingsVO.eCanonizationMethod.None);

        }
        private static void Init_SignKind()
        {
            SignKindMap.Add(eSignKind.Enveloped, SignSettingsVO.eSignKind.Enveloped);
            SignKindMap.Add(eSignKind.Enveloping, SignSettingsVO.eSignKind.Enveloping);
            SignKindMap.Add(eSignKind.External, SignSettingsVO.eSignKind.External);
        }

        /// <summary>
        /// Starts from a freshly constructed XAdESSettings, so every property the mapping does not
        /// touch keeps that object's own initial value.
        /// </summary>
        public static XAdESSettings MapProfileTo_SignSettings(ProfileXAdESVO profile)
        {
            return MapProfileTo_SignSettings(profile, new XAdESSettings());
        }
        /// <summary>
        /// Only canonicalization, signature kind, TSP inclusion and hash algorithm are overwritten;
        /// every other property of the passed settings keeps its value, so a caller can pre-fill
        /// it. The profile, its SignSettings and settings.TSP_Settings must be non-null.
        /// </summary>
        public static XAdESSettings MapProfileTo_SignSettings(ProfileXAdESVO profile, XAdESSettings settings)
        {
            SignSettingsVO cnv = profile.SignSettings;

            settings.CanonizationMethod = CanonizationMethodMap.MapByValue(cnv.CanonizationMethod);
            settings.SignKind = SignKindMap.MapByValue(cnv.SignKind);
            settings.TSP_Settings.IncludeTSP = cnv.TSP_Settings.IncludeTSP;
            settings.HashAlgorithm = HashAlgorithmMap.MapByValue(cnv.HashAlgorithm);
            
            
            return settings;
        }
    }
} 
