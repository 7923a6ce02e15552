/*
 * Migrates the signer profiles held in the old profile store into the PAdES profile store.
 * CheckAndConvert runs the migration and, if anything throws, has the shared ProfileSettings
 * manager load its settings before the exception propagates. RunConversion walks the old profiles,
 * rebuilds each one as a PAdES profile through the CreateFrom overloads, adds it to the PAdES
 * store, and only after the whole loop deletes the old profiles and saves. Enum values cross
 * between the two type families through static name-for-name maps that the static constructor
 * builds once.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;

using RENBERA.Shared.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings
{
    using OldSignerProfile = ProfileSettings.ProfileVOs;
    using OldSign = ProfileSettings.ProfileVOs.SignSettingsVO;
    using OldLook = ProfileSettings.ProfileVOs.SignLook;
    using OldText = ProfileSettings.ProfileVOs.SignLook_Text;
    using OldPosition = ProfileSettings.ProfileVOs.SignLook_Position;
    using OldEncryptFile = ProfileSettings.ProfileVOs.EncryptFile;

    using NewSignerProfile = ProfileSettings.PAdES;
    using NewSign = ProfileSettings.PAdES.SignSettingsVO;
    using NewLook = ProfileSettings.PAdES.SignLook;
    using NewText = ProfileSettings.PAdES.SignLook_Text;
    using NewPosition = ProfileSettings.PAdES.SignLook_Position;
    using NewEncryptFile = ProfileSettings.PAdES.EncryptFile;

    /// <summary>
    /// Each CreateFrom overload pairs one Old type with its New counterpart of the same shape, and
    /// parents call children for nested objects.
    /// </summary>
    class ConverterOldProfilesToNewPades
    {
        /// <summary>
        /// Captured from ProfileSettings.Current at construction, so the old store, the PAdES
        /// store, the delete and the save all go through this one manager instance.
        /// </summary>
        ProfileSettings.ProfileSettings _profileSettingsManager;


        /// <summary>
        /// Enum translation tables, shared by all instances; an Old value converts to the New
        /// member registered with Add for it.
        /// </summary>
        static TypeMapper<OldSign.eHashAlgorithm, NewSign.eHashAlgorithm> _signeHashAlgorithmMap;
        static TypeMapper<OldSign.eConversionPdfToPdfType, NewSign.eConversionPdfToPdfType> _ConversionPdfToPdfTypeMap;
        static TypeMapper<OldSign.eConversionPdfType, NewSign.eConversionPdfType> _ConversionPdfTypeMap;        
        static TypeMapper<OldPosition.RelativeCorner, NewPosition.RelativeCorner> _RelativeCornerMap;        
        static TypeMapper<OldText.eKey, NewText.eKey> _signLook_Text_eKeyMap;

        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member is
        /// used, so the maps are filled before any CreateFrom call reads them.
        /// </summary>
        static ConverterOldProfilesToNewPades()
        {
            Init_eHashAlgorithm();
            Init_eConversionPdfToPdfType();
            Init_ConversionPdfType();
            Init_eRelativeCorner();
            Init_signLook_Text_eKey();
        }

        /// <summary>
        /// Six key pairs, each Old member matched to the New member of the same name; only these
        /// six are registered.
        /// </summary>
        private static void Init_signLook_Text_eKey()
        {
            _signLook_Text_eKeyMap = new TypeMapper<OldText.eKey, NewText.eKey>();
            _signLook_Text_eKeyMap.Add(OldText.eKey.Algorithm, NewText.eKey.Algorithm);
            _signLook_Text_eKeyMap.Add(OldText.eKey.Any, NewText.eKey.Any);
            _signLook_Text_eKeyMap.Add(OldText.eKey.CN, NewText.eKey.CN);
            _signLook_Text_eKeyMap.Add(OldText.eKey.Organization, NewText.eKey.Organization);
            _signLook_Text_eKeyMap.Add(OldText.eKey.Time, NewText.eKey.Time);
            _signLook_Text_eKeyMap.Add(OldText.eKey.Title, NewText.eKey.Title);
        }

        /// <summary>
        /// Four corner pairs, matched by name; the position's PositionRelativeTo goes through this
        /// map.
        /// </summary>
        static void Init_eRelativeCorner()
        {
            _RelativeCornerMap = new TypeMapper<OldPosition.RelativeCorner, NewPosition.RelativeCorner>();
            _RelativeCornerMap.Add(OldPosition.RelativeCorner.LeftBottom, NewPosition.RelativeCorner.LeftBottom);
            _RelativeCornerMap.Add(OldPosition.RelativeCorner.LeftTop, NewPosition.RelativeCorner.LeftTop);
            _RelativeCornerMap.Add(OldPosition.RelativeCorner.RightBottom, NewPosition.RelativeCorner.RightBottom);
            _RelativeCornerMap.Add(OldPosition.RelativeCorner.RightTop, NewPosition.RelativeCorner.RightTop);
        }

        /// <summary>
        /// Registers SHA1, SHA256, SHA384 and SHA512 only; an old profile's HashAlgorithm is looked
        /// up here.
        /// </summary>
        static void Init_eHashAlgorithm()
        {
            _signeHashAlgorithmMap = new TypeMapper<OldSign.eHashAlgorithm, NewSign.eHashAlgorithm>();
            _signeHashAlgorithmMap.Add(OldSign.eHashAlgorithm.SHA1, NewSign.eHashAlgorithm.SHA1);
            _signeHashAlgorithmMap.Add(OldSign.eHashAlgorithm.SHA256, NewSign.eHashAlgorithm.SHA256);
            _signeHashAlgorithmMap.Add(OldSign.eHashAlgorithm.SHA384, NewSign.eHashAlgorithm.SHA384);
            _signeHashAlgorithmMap.Add(OldSign.eHashAlgorithm.SHA512, NewSign.eHashAlgorithm.SHA512);
        }

        /// <summary>
        /// Nine pairs, None plus the PDF/A levels 1a to 3u, matched by name.
        /// </summary>
        static void Init_eConversionPdfToPdfType()
        {
            _ConversionPdfToPdfTypeMap = new TypeMapper<OldSign.eConversionPdfToPdfType, NewSign.eConversionPdfToPdfType>();
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.None, NewSign.eConversionPdfToPdfType.None);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA1a, NewSign.eConversionPdfToPdfType.PdfA1a);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA1b, NewSign.eConversionPdfToPdfType.PdfA1b);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA2a, NewSign.eConversionPdfToPdfType.PdfA2a);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA2b, NewSign.eConversionPdfToPdfType.PdfA2b);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA2u, NewSign.eConversionPdfToPdfType.PdfA2u);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA3a, NewSign.eConversionPdfToPdfType.PdfA3a);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA3b, NewSign.eConversionPdfToPdfType.PdfA3b);
            _ConversionPdfToPdfTypeMap.Add(OldSign.eConversionPdfToPdfType.PdfA3u, NewSign.eConversionPdfToPdfType.PdfA3u);
        }

        /// <summary>
        /// Same nine members as the PdfToPdf map, but for the separate eConversionPdfType enums, so
        /// it needs its own table.
        /// </summary>
        static void Init_ConversionPdfType()
        {
            _ConversionPdfTypeMap = new TypeMapper<OldSign.eConversionPdfType, NewSign.eConversionPdfType>();

            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.None, NewSign.eConversionPdfType.None);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA1a, NewSign.eConversionPdfType.PdfA1a);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA1b, NewSign.eConversionPdfType.PdfA1b);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA2a, NewSign.eConversionPdfType.PdfA2a);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA2b, NewSign.eConversionPdfType.PdfA2b);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA2u, NewSign.eConversionPdfType.PdfA2u);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA3a, NewSign.eConversionPdfType.PdfA3a);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA3b, NewSign.eConversionPdfType.PdfA3b);
            _ConversionPdfTypeMap.Add(OldSign.eConversionPdfType.PdfA3u, NewSign.eConversionPdfType.PdfA3u);
        }

        public ConverterOldProfilesToNewPades()
        {
            _profileSettingsManager = ProfileSettings.ProfileSettings.Current;
        }

        /// <summary>
        /// Public entry point. Any exception from the migration, including a NullReferenceException
        /// from a missing nested object, reaches the catch below.
        /// </summary>
        public void CheckAndConvert()
        {
            try
            {
                RunConversion();
            }
            catch
            {
                // RunConversion may already have added profiles to the manager before the failure;
                // the manager is asked to load its settings first, and the bare throw then
                // rethrows the original exception with its stack trace.
                _profileSettingsManager.LoadSettings();
                throw;
            }
        }

        /// <summary>
        /// The order matters: every profile is added first, and the old profiles are deleted and
        /// the result saved only after the loop finishes. A throw inside the loop therefore never
        /// reaches the delete or the save.
        /// </summary>
        void RunConversion()
        {
            var manipulator = _profileSettingsManager.OldManipulator;

            foreach (var item in manipulator.Get_Profiles())
            {
                // Item2 of each entry is the key passed to both Get and Exist, so it is used as
                // the profile id in both stores.
                var oldProfile = _profileSettingsManager.OldManipulator.Get(item.Item2);

                // If the PAdES store already has a profile with this id, the old profile gets a
                // fresh Guid before copying. The migrated profile then sits beside the existing
                // one under its own id.
                if (_profileSettingsManager.PAdESManipulator.Exist(item.Item2))
                {
                    oldProfile.ProfileId = Guid.NewGuid();
                }

                var newProfile = CreateFrom(oldProfile);

                _profileSettingsManager.PAdESManipulator.Add(newProfile);
            }

            // Runs once, after all profiles are added, and before the save, so the deletion and
            // the new profiles are stored together.
            _profileSettingsManager.DeleteOldProfiles();
            _profileSettingsManager.SaveSettings();
        }

        /// <summary>
        /// Copies id, which may be the fresh Guid set above, and name, then converts the nested
        /// sign settings. A null SignSettings throws NullReferenceException in the next overload.
        /// </summary>
        NewSignerProfile.ProfilePAdESVO CreateFrom(OldSignerProfile.ProfileOldVO data)
        {
            return new NewSignerProfile.ProfilePAdESVO
            {
                ProfileId = data.ProfileId,
                Name = data.Name,
                SignSettings = CreateFrom(data.SignSettings)
            };
        }

        /// <summary>
        /// Plain fields copy straight across. The three enum fields go through the static maps, and
        /// EncryptFile, SignLook and TSP_Settings are rebuilt by their own overloads.
        /// </summary>
        NewSign CreateFrom(OldSign data)
        {
            return new NewSign
            {
                CompatibleWithPDFA = data.CompatibleWithPDFA,
                ConversionPdfToPdfType = _ConversionPdfToPdfTypeMap.get_MapByKey(data.ConversionPdfToPdfType),
                ConversionPdfType = _ConversionPdfTypeMap.get_MapByKey(data.ConversionPdfType),
                CreateBackupBeforeSign = data.CreateBackupBeforeSign,
                EnableConversionDocToPdf_BeforeSign = data.EnableConversionDocToPdf_BeforeSign,
                EnableConversionPdfToPdf_BeforeSign = data.EnableConversionPdfToPdf_BeforeSign,
                EncryptFile = CreateFrom(data.EncryptFile),
                ForcePKCS_PSS15 = data.ForcePKCS_PSS15,
                HashAlgorithm = _signeHashAlgorithmMap.get_MapByKey(data.HashAlgorithm),
                LockFormFields = data.LockFormFields,
                SignLocation = data.SignLocation,
                SignLook = CreateFrom(data.SignLook),
                SignReason = data.SignReason,
                TSP_Settings = CreateFrom(data.TSP_Settings)
            };
        }

        /// <summary>
        /// The password moves over unchanged, in whatever form the old profile stored it.
        /// </summary>
        NewEncryptFile CreateFrom(OldEncryptFile data)
        {
            return new NewEncryptFile
            {
                Enable = data.Enable,
                Password = data.Password
            };
        }

        /// <summary>
        /// Copies the TSP flags and TSPId field for field.
        /// </summary>
        NewSignerProfile.TSP_Settings CreateFrom(OldSignerProfile.TSP_Settings data)
        {
            return new NewSignerProfile.TSP_Settings
            {
                DataConverted = data.DataConverted,
                IncludeTSP = data.IncludeTSP,
                TSPId = data.TSPId
            };
        }

        /// <summary>
        /// Visibility and BackgroundImageFile copy directly. Pages, Position and Texts each go
        /// through their own overload, so none of them may be null.
        /// </summary>
        NewLook CreateFrom(OldLook data)
        {
            return new NewLook
            {
                Visibility = data.Visibility,
                Pages = CreateFrom(data.Pages),
                Position = CreateFrom(data.Position),
                BackgroundImageFile = data.BackgroundImageFile,
                Texts = CreateFrom(data.Texts)
            };
        }


        /// <summary>
        /// The page choice flags and CustomPagesValues are assigned as they are, with no parsing or
        /// checks.
        /// </summary>
        NewSignerProfile.SignLook_Pages CreateFrom(OldSignerProfile.SignLook_Pages data)
        {
            return new NewSignerProfile.SignLook_Pages
            {
                CustomPages = data.CustomPages,
                CustomPagesValues = data.CustomPagesValues,
                FirstPage = data.FirstPage,
                LastPage = data.LastPage,
            };
        }

        /// <summary>
        /// All millimetre sizes, offsets and automatic size flags copy unchanged. Only the
        /// reference corner is translated, so for example RelativePositionXMM 10 from RightTop
        /// stays 10 from RightTop.
        /// </summary>
        NewPosition CreateFrom(OldPosition data)
        {
            return new NewPosition
            {
                AutomaticHeight = data.AutomaticHeight,
                AutomaticWidth = data.AutomaticWidth,
                DocumentDimension_HeightMM = data.DocumentDimension_HeightMM,
                DocumentDimension_WidthMM = data.DocumentDimension_WidthMM,
                HeightMM = data.HeightMM,
                PositionRelativeTo = _RelativeCornerMap.get_MapByKey(data.PositionRelativeTo),
                RelativePositionXMM = data.RelativePositionXMM,
                RelativePositionYMM = data.RelativePositionYMM,
                WidthMM = data.WidthMM,
            };
        }


        /// <summary>
        /// Builds one NewText per OldText in the same order. An empty array gives an empty array,
        /// and a null array throws when the foreach starts.
        /// </summary>
        NewText[] CreateFrom(OldText[] data)
        {
            var result = new List<NewText>();

            foreach (var item in data)
            {
                var text = new NewText();
                text.CustomText = item.CustomText;
                text.EnumVal = item.EnumVal;
                text.FontSize = item.FontSize;
                text.IsEnabled = item.IsEnabled;
                // Only the Key goes through a map; CustomText, EnumVal, FontSize and IsEnabled
                // copy directly.
                text.Key = _signLook_Text_eKeyMap.get_MapByKey(item.Key);

                result.Add(text);
            }

            return result.ToArray();
        }
    }
}
