/*
 * Edits the hash algorithm and destination-extension choice of an ABOK profile's sign settings. A
 * static map is filled once by the static constructor and translates between the settings enum and
 * the form's own eHashAlgorithm. Set_FromProfile loads a profile into the bound form properties,
 * and Set_ToProfile writes them back onto the same SignSettingsVO. The constructor fills the hash
 * combo and preselects SHA256, so the form has a selection even before a profile is loaded. The
 * three destination-extension flags act as one choice: loading clears all three and then sets at
 * most one.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ABOK
{
    internal class GeneralSettings_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// Pairs each SignSettingsVO hash value with the form value of the same name; MapByKey goes
        /// from the settings enum to the form enum, and MapByValue goes back.
        /// </summary>
        public static TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap;

        public Action Action_UpdateDataBetweenViews;

        static GeneralSettings_ViewModel()
        {
            HashAlgorithmMap = new TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm>();
            Init_HashAlgorithm();
        }

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA1, eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA256, eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA384, eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA512, eHashAlgorithm.SHA512);
        }

        public ObservableCollection<WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }

        public PropertyModelView<WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eHashAlgorithm>>();

        public PropertyModelView<bool> Form_DestExtension_Automatic { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Form_DestExtension_Ep1 { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Form_DestExtension_Ep2 { get; set; } = new PropertyModelView<bool>();

        public GeneralSettings_ViewModel()
        {
            FormHashAlgorithm_SourceData = new ObservableCollection<WpfComboSourceItem<eHashAlgorithm>>();
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1", false));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));
            // Index 1 is the SHA256 entry added above; Set_FromProfile replaces this default when
            // a profile is loaded.
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData[1];
        }

        public void Set_FromProfile(ProfileABOKVO profile)
        {
            SignSettingsVO p = profile.SignSettings;

            eHashAlgorithm hashType = HashAlgorithmMap.MapByKey(p.HashAlgorithm);
            // Looks up the combo entry whose key matches, so the bound selection is the same
            // object that is held in the source list.
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);

            Set_FromProfile_DestExt(profile);
        }
        private void Set_FromProfile_DestExt(ProfileABOKVO profile)
        {
            // All three flags are cleared first so a flag left over from a previously loaded
            // profile cannot stay set; a DestExtension outside the three cases leaves them all
            // false.
            Form_DestExtension_Automatic.Value = false;
            Form_DestExtension_Ep1.Value = false;
            Form_DestExtension_Ep2.Value = false;


            switch (profile.SignSettings.DestExtension)
            {
                case SignSettingsVO.eDestExtension.Automatic:
                    Form_DestExtension_Automatic.Value = true;
                    break;

                case SignSettingsVO.eDestExtension.ep1:
                    Form_DestExtension_Ep1.Value = true;
                    break;

                case SignSettingsVO.eDestExtension.ep2:
                    Form_DestExtension_Ep2.Value = true;
                    break;

                default:
                    break;
            }
        }

        public void Set_ToProfile(ProfileABOKVO profile)
        {
            // Reads the key of the current selection and maps it back to the settings enum, so the
            // SHA384 entry becomes SignSettingsVO.eHashAlgorithm.SHA384.
            profile.SignSettings.HashAlgorithm = HashAlgorithmMap.MapByValue(FormeHashAlgorithm_SelectedItem.Value.Key);
            Set_ToProfile_DestExt(profile);
        }

        private void Set_ToProfile_DestExt(ProfileABOKVO profile)
        {
            // The checks run in order without else, so if more than one flag were true the later
            // one wins (Ep2 over Ep1 over Automatic); if none is true, the profile keeps its
            // previous DestExtension.
            if (Form_DestExtension_Automatic.Value)
            {
                profile.SignSettings.DestExtension = SignSettingsVO.eDestExtension.Automatic;
            }
            if (Form_DestExtension_Ep1.Value)
            {
                profile.SignSettings.DestExtension = SignSettingsVO.eDestExtension.ep1;
            }
            if (Form_DestExtension_Ep2.Value)
            {
                profile.SignSettings.DestExtension = SignSettingsVO.eDestExtension.ep2;
            }
        }

        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }
    }
}
