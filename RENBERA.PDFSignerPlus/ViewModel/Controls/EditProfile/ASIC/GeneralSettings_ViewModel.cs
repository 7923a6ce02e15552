/*
 * Edits the general sign settings of an ASIC profile: hash algorithm, backup-before-sign flag,
 * container name extension and signature type. The form offers four signature types, while the
 * profile stores only CAdES or XAdES. The timestamp variant is therefore derived on load from
 * TSP_Settings.IncludeTSP and dropped again on save. PublicAPI_Set_FromProfile fills the bound
 * properties from a ProfileASICVO, and PublicAPI_Set_ToProfile writes them back. Hash values pass
 * through a static two-way map built once in the static constructor. Changing the selected
 * signature type raises EventASiCESignTypeChange for listeners.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ASIC
{
    public class GeneralSettings_ViewModel : CustomBaseViewModel
    {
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
        public ObservableCollection<WpfComboSourceItem<eASiCESigType>> FormASiCESignType_SourceData { get; set; }

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check even when nobody
        /// has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> EventASiCESignTypeChange = delegate { };

        #region Bind
        public PropertyModelView<bool> FormCreateBackupBeforeSign { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eHashAlgorithm>>();
        public PropertyModelView<string> FormExtensionName { get; set; } = new PropertyModelView<string>();
        public PropertyModelViewMvvM<WpfComboSourceItem<eASiCESigType>> FormASiCESignType_SelectedItem { get; set; } = new PropertyModelViewMvvM<WpfComboSourceItem<eASiCESigType>>();
        #endregion
        public GeneralSettings_ViewModel()
        {
            FormHashAlgorithm_SourceData = new ObservableCollection<WpfComboSourceItem<eHashAlgorithm>>();
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1", false));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));
            // Preselects SHA256 (index 1) until a profile is loaded.
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData[1];

            FormASiCESignType_SourceData = new ObservableCollection<WpfComboSourceItem<eASiCESigType>>();
            FormASiCESignType_SourceData.Add(new WpfComboSourceItem<eASiCESigType>(eASiCESigType.CAdES, "CAdES"));
            FormASiCESignType_SourceData.Add(new WpfComboSourceItem<eASiCESigType>(eASiCESigType.CAdES_T, "CAdES-T"));
            FormASiCESignType_SourceData.Add(new WpfComboSourceItem<eASiCESigType>(eASiCESigType.XAdES, "XAdES"));
            FormASiCESignType_SourceData.Add(new WpfComboSourceItem<eASiCESigType>(eASiCESigType.XAdES_T, "XAdES-T"));
            FormASiCESignType_SelectedItem.Value = FormASiCESignType_SourceData[0];
            // The callback is attached after the default CAdES selection is assigned, so that
            // initial assignment does not go through it; later sets of Value forward to
            // EventASiCESignTypeChange.
            FormASiCESignType_SelectedItem.Action_WasSet = FormASiCESignType_SelectedItem_PropertyChanged;
        }


        private void FormASiCESignType_SelectedItem_PropertyChanged()
        {
            EventASiCESignTypeChange(this, EventArgs.Empty);
        }

        public void PublicAPI_Set_FromProfile(ProfileASICVO profile)
        {
            SignSettingsVO p = profile.SignSettings;

            eHashAlgorithm hashType = HashAlgorithmMap.MapByKey(p.HashAlgorithm);
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);

            FormCreateBackupBeforeSign.Value = profile.SignSettings.CreateBackupBeforeSign;

            // The extension text is copied as is, with no trimming or check for an empty value.
            FormExtensionName.Value = profile.SignSettings.ASICNameExtension;

            eASiCESigType asiceType = GetASiCETypeFromProfile(profile);
            // First cannot fail here, because GetASiCETypeFromProfile returns only the four values
            // that the constructor put in the source list.
            FormASiCESignType_SelectedItem.Value = FormASiCESignType_SourceData.First(x => x.Key == asiceType);
        }

        public void PublicAPI_Set_ToProfile(ProfileASICVO profile)
        {
            SignSettingsVO p = profile.SignSettings;

            p.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;
            // Maps the selected form value back to the settings enum, so SHA512 becomes
            // SignSettingsVO.eHashAlgorithm.SHA512.
            p.HashAlgorithm = HashAlgorithmMap.MapByValue(FormeHashAlgorithm_SelectedItem.Value.Key);

            p.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;
            p.ASICNameExtension = FormExtensionName.Value;

            // Only CAdES or XAdES is stored here; whether the _T variant applies lives in
            // TSP_Settings.IncludeTSP, which this method does not write.
            p.ASiCESigType = GetASiCEType(FormASiCESignType_SelectedItem.Value.Key);
        }

        /// <summary>
        /// Combines the stored base type with the timestamp flag: CAdES with IncludeTSP false gives
        /// CAdES, and with true gives CAdES_T. Any stored value other than CAdES is handled as
        /// XAdES, giving XAdES or XAdES_T in the same way.
        /// </summary>
        private eASiCESigType GetASiCETypeFromProfile(ProfileASICVO profile)
        {
            SignSettingsVO p = profile.SignSettings;

            if (p.ASiCESigType == SignSettingsVO.eASiCEType.CAdES)
            {
                if (p.TSP_Settings.IncludeTSP == false) return eASiCESigType.CAdES;
                return eASiCESigType.CAdES_T;
            }
            else
            {
                if (p.TSP_Settings.IncludeTSP == false) return eASiCESigType.XAdES;
                return eASiCESigType.XAdES_T;
            }
        }
        /// <summary>
        /// Reverses GetASiCETypeFromProfile without the timestamp part: CAdES_T collapses to CAdES,
        /// and both XAdES entries collapse to XAdES.
        /// </summary>
        private SignSettingsVO.eASiCEType GetASiCEType(eASiCESigType at)
        {
            if(at == eASiCESigType.CAdES || at == eASiCESigType.CAdES_T)
            {
                return SignSettingsVO.eASiCEType.CAdES;
            }
            else
            {
                return SignSettingsVO.eASiCEType.XAdES;
            }
        }

        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }
        public enum eASiCESigType
        {
            CAdES = 0,
            CAdES_T = 1,
            XAdES = 3,
            XAdES_T = 4
        }
    }
}
