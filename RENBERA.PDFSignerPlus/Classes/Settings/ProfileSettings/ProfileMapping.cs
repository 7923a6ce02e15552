/*
 * Translates a stored PAdES signing profile into the signing library's SignSettings object. The
 * static constructor builds one-to-one enum lookup tables before any mapping runs, and the mapping
 * methods read them. These tables cover hash algorithm, text key, time-format language, PDF/A
 * conformance level and image position. MapProfileTo_SignSettings copies flags and strings
 * directly and hands the visible-signature part to Map_SignLook. Map_SignLook converts page
 * corners through a switch that throws on any value it does not list.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.PDF.Settings;
using GemBox.Document;
using System;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// Converting PAdES profiles to signing library settings
    /// </summary>
    internal static class ProfileMapping
    {
        /// <summary>
        /// The library enum is the first type argument and the profile enum the second, which is
        /// why MapProfileTo_SignSettings resolves a profile value with MapByValue.
        /// </summary>
        public static TypeMapper<SignSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm> HashAlgorithmMap;

        /// <summary>
        /// Here the profile enum is the first type argument, so Map_SignLook resolves text keys
        /// with MapByKey.
        /// </summary>
        public static TypeMapper<PAdES.SignLook_Text.eKey, Signing.PDF.Settings.SignLook_Text.eKey> SignLook_Text_Key_Map;

        /// <summary>
        /// Init_SignLook_TFL_Key enters only CZ and En_GB.
        /// </summary>
        public static TypeMapper<PAdES.SignLook_Text.eTimeFormatLanguage, Signing.PDF.Settings.SignLook_Text.eTimeFormatLanguage> SignLook_Text_TFL_Map;

        /// <summary>
        /// Pairs each profile PDF/A conversion choice, None included, with the GemBox.Document
        /// conformance level of the same name.
        /// </summary>
        public static TypeMapper<SignSettingsVO.eConversionPdfType, PdfConformanceLevel> ConversionPdfTypeMap;

        #region INIT

        /// <summary>
        /// Each map must be created before its Init_ method runs, because those methods call Add on
        /// the field directly. Swapping the two groups would throw NullReferenceException during
        /// type initialization.
        /// </summary>
        static ProfileMapping()
        {
            HashAlgorithmMap = new TypeMapper<SignSettings.eHashAlgorithm, SignSettingsVO.eHashAlgorithm>();
            SignLook_Text_Key_Map = new TypeMapper<PAdES.SignLook_Text.eKey, Signing.PDF.Settings.SignLook_Text.eKey>();
            SignLook_Text_TFL_Map = new TypeMapper<PAdES.SignLook_Text.eTimeFormatLanguage, Signing.PDF.Settings.SignLook_Text.eTimeFormatLanguage>();
            ConversionPdfTypeMap = new TypeMapper<SignSettingsVO.eConversionPdfType, PdfConformanceLevel>();
            ImagePosition_Map = new TypeMapper<PAdES.SignLook.eImagePosition, Signing.PDF.Settings.SignLook.eImagePosition>();

            Init_HashAlgorithm();
            Init_TSPHashAlgorithm();
            Init_SignLook_Text_Key();
            Init_SignLook_TFL_Key();
            Init_ConversionPdfType_Key();
            Init_ImagePosition();
        }

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha1, SignSettingsVO.eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha256, SignSettingsVO.eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha384, SignSettingsVO.eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(SignSettings.eHashAlgorithm.Sha512, SignSettingsVO.eHashAlgorithm.SHA512);
        }

        /// <summary>
        /// The null initializer runs before the static constructor body, so this field holds the
        /// instance created there once the class is initialized.
        /// </summary>
        public static TypeMapper<PAdES.SignLook.eImagePosition, Signing.PDF.Settings.SignLook.eImagePosition> ImagePosition_Map = null;

        private static void Init_ImagePosition()
        {
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.None, Signing.PDF.Settings.SignLook.eImagePosition.None);
            // Background is the one entry whose name differs between the two enums: the library
            // calls that position Centred.
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.Background, Signing.PDF.Settings.SignLook.eImagePosition.Centred);
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.Left, Signing.PDF.Settings.SignLook.eImagePosition.Left);
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.Top, Signing.PDF.Settings.SignLook.eImagePosition.Top);
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.Right, Signing.PDF.Settings.SignLook.eImagePosition.Right);
            ImagePosition_Map.Add(Classes.Settings.ProfileSettings.PAdES.SignLook.eImagePosition.Down, Signing.PDF.Settings.SignLook.eImagePosition.Down);
        }

        private static void Init_TSPHashAlgorithm()
        {
        }

        private static void Init_SignLook_Text_Key()
        {
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.Algorithm, Signing.PDF.Settings.SignLook_Text.eKey.Algorithm);
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.Any, Signing.PDF.Settings.SignLook_Text.eKey.Any);
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.CN, Signing.PDF.Settings.SignLook_Text.eKey.CN);
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.Organization, Signing.PDF.Settings.SignLook_Text.eKey.Organization);
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.Time, Signing.PDF.Settings.SignLook_Text.eKey.Time);
            SignLook_Text_Key_Map.Add(PAdES.SignLook_Text.eKey.Title, Signing.PDF.Settings.SignLook_Text.eKey.Title);
        }

        private static void Init_SignLook_TFL_Key()
        {
            SignLook_Text_TFL_Map.Add(PAdES.SignLook_Text.eTimeFormatLanguage.CZ, Signing.PDF.Settings.SignLook_Text.eTimeFormatLanguage.CZ);
            SignLook_Text_TFL_Map.Add(PAdES.SignLook_Text.eTimeFormatLanguage.En_GB, Signing.PDF.Settings.SignLook_Text.eTimeFormatLanguage.En_GB);
        }

        private static void Init_ConversionPdfType_Key()
        {
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.None, PdfConformanceLevel.None);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA1a, PdfConformanceLevel.PdfA1a);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA1b, PdfConformanceLevel.PdfA1b);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA2a, PdfConformanceLevel.PdfA2a);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA2b, PdfConformanceLevel.PdfA2b);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA2u, PdfConformanceLevel.PdfA2u);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA3a, PdfConformanceLevel.PdfA3a);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA3b, PdfConformanceLevel.PdfA3b);
            ConversionPdfTypeMap.Add(SignSettingsVO.eConversionPdfType.PdfA3u, PdfConformanceLevel.PdfA3u);
        }

        #endregion INIT

        /// <summary>
        /// Map RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.ProfilePAdESVO =>
        /// To RENBERA.Signing.PDF.Settings.SignSettings
        /// </summary>
        /// <param name="profile">Input profile</param>
        /// <returns></returns>
        public static SignSettings MapProfileTo_SignSettings(ProfilePAdESVO profile)
        {
            // Starts from a new SignSettings, so every field this mapping does not assign keeps
            // the library's defaults.
            return MapProfileTo_SignSettings(profile, new SignSettings());
        }

        /// <summary>
        /// Writes into the caller's settings object and returns that same instance, and fields not
        /// assigned below keep their previous values. profile.SignSettings and the nested
        /// TSP_Settings, EncryptFile, SignLook and OcspCrlSettings objects are dereferenced without
        /// checks.
        /// </summary>
        public static SignSettings MapProfileTo_SignSettings(ProfilePAdESVO profile, SignSettings settings)
        {
            var sig = profile.SignSettings;

            settings.TSP_Settings.IncludeTSP = sig.TSP_Settings.IncludeTSP;

            Map_SignLook(profile, settings.SignLook);

            settings.EncryptFile.Enable = sig.EncryptFile.Enable;
            // The password is copied as given, whether or not Enable is set.
            settings.EncryptFile.Password = sig.EncryptFile.Password;

            settings.CreateBackupBeforeSign = sig.CreateBackupBeforeSign;
            settings.LockFormFields = sig.LockFormFields;
            settings.LockDocument = sig.LockDocument;
            settings.CompatibleWithPDFA = sig.CompatibleWithPDFA;

            // For example, profile SHA256 becomes SignSettings.eHashAlgorithm.Sha256, following
            // the pairs in Init_HashAlgorithm.
            settings.HashAlgorithm = HashAlgorithmMap.MapByValue(sig.HashAlgorithm);

            settings.SignReason = sig.SignReason;
            settings.SignLocation = sig.SignLocation;

            settings.EnableConversionDocToPdf_BeforeSign = sig.EnableConversionDocToPdf_BeforeSign;

            // Validation data is set up only when a timestamp is included too. IncludeTSP true
            // with AddValidationData false, or the reverse, both take the Clear branch.
            if (sig.TSP_Settings.IncludeTSP && sig.TSP_Settings.AddValidationData)
                settings.OcspCrlSettings.Init_MandatoryOCSPOnly();
            else
                settings.OcspCrlSettings.Clear();

            return settings;
        }

        /// <summary>
        /// Map signLook params
        /// </summary>
        /// <param name="profile"></param>
        private static void Map_SignLook(ProfilePAdESVO profile, Signing.PDF.Settings.SignLook signLook)
        {
            // Only the SignLook part of the profile is read, and signLook is filled in place
            // rather than replaced.
            var profSignLook = profile.SignSettings.SignLook;

            signLook.Visibility = profSignLook.Visibility;
            signLook.BackgroundImageFile = profSignLook.BackgroundImageFile;

            signLook.Pages.FirstPage = profSignLook.Pages.FirstPage;
            signLook.Pages.LastPage = profSignLook.Pages.LastPage;
            signLook.Pages.CustomPages = profSignLook.Pages.CustomPages;
            signLook.Pages.CustomPageValues = profSignLook.Pages.CustomPagesValues;

            signLook.Position.AutomaticHeight = profSignLook.Position.AutomaticHeight;
            signLook.Position.AutomaticWidth = profSignLook.Position.AutomaticWidth;

            signLook.Position.HeightMM = profSignLook.Position.HeightMM;
            // Corners go through Helper_Map rather than a TypeMapper, so an unlisted corner throws
            // here and aborts the whole mapping.
            signLook.Position.PositionRelativeTo = Helper_Map(profSignLook.Position.PositionRelativeTo);
            signLook.Position.RelativePositionXMM = profSignLook.Position.RelativePositionXMM;
            signLook.Position.RelativePositionYMM = profSignLook.Position.RelativePositionYMM;
            signLook.Position.WidthMM = profSignLook.Position.WidthMM;

            signLook.Pages.CustomPages = profSignLook.Pages.CustomPages;
            signLook.Pages.CustomPageValues = profSignLook.Pages.CustomPagesValues;
            // The profile enum is the key here, so Background in the profile yields Centred in the
            // library.
            signLook.BackgroundImageFilePosition = ImagePosition_Map.MapByKey(profSignLook.BackgroundImagePosition);

            // Builds a new array from the enabled texts only, replacing any earlier Texts, and an
            // empty or all-disabled list gives an empty array. Wrap settings come from the look
            // itself, so each text gets the same values. EnumVal is always cast to the
            // time-format-language enum, mapped and cast back to int, whatever the text's Key.
            signLook.Texts = profSignLook.Texts
                .Where(x => x.IsEnabled)
                .Select(x => new Signing.PDF.Settings.SignLook_Text()
                {
                    CustomText = x.CustomText,
                    FontSize = x.FontSize,
                    Key = SignLook_Text_Key_Map.MapByKey(x.Key),
                    EnumVal = (int)SignLook_Text_TFL_Map.MapByKey((PAdES.SignLook_Text.eTimeFormatLanguage)x.EnumVal),
                    ValShowTimeZone = x.ValShowTimeZone,
                    EnableWordWrapping = profSignLook.Texts_EnableTextWrap,
                    WordWrapLimit = profSignLook.Texts_TextWrapRowLimit
                }).ToArray();
        }

        /// <summary>
        /// Helper for map SignLook_Position.RelativeCorner
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        static Signing.PDF.Settings.SignLook_Position.RelativeCorner Helper_Map(PAdES.SignLook_Position.RelativeCorner input)
        {
            // Translates each of the four corners by name. Any other value, such as an undefined
            // integer cast to the enum, throws NotImplementedException.
            switch (input)
            {
                case PAdES.SignLook_Position.RelativeCorner.LeftTop:
                    return Signing.PDF.Settings.SignLook_Position.RelativeCorner.LeftTop;

                case PAdES.SignLook_Position.RelativeCorner.RightTop:
                    return Signing.PDF.Settings.SignLook_Position.RelativeCorner.RightTop;

                case PAdES.SignLook_Position.RelativeCorner.LeftBottom:
                    return Signing.PDF.Settings.SignLook_Position.RelativeCorner.LeftBottom;

                case PAdES.SignLook_Position.RelativeCorner.RightBottom:
                    return Signing.PDF.Settings.SignLook_Position.RelativeCorner.RightBottom;

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
