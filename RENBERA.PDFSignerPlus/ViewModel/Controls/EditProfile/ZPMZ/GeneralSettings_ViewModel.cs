/*
 * Backs the general signing-settings section of a profile editor. It fills two combo lists (hash
 * algorithm and PDF/A conversion type) and holds two checkbox values, then copies them to and from
 * a profile's SignSettings. The view model has its own hash enum, and the static HashAlgorithmMap
 * translates between it and the settings enum in both directions. A new instance starts with
 * SHA256 and the first conversion type selected. Set_FromProfile then overwrites the form from a
 * profile, and Set_ToProfile writes the form back into it.
 */
namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ZPMZ
{
    using System.Linq;
    using BaseViewModel = New.CustomBaseViewModel;
    using NSettings = Classes.Settings.ProfileSettings.ZPMZ.ProfileZPMZVO;
    public class GeneralSettings_ViewModel : BaseViewModel
    {
        #region Property

       
         /// <summary>
         /// Used as the key type of the hash combo items. Each member is paired with the settings
         /// member of the same name in Init_HashAlgorithm.
         /// </summary>
         public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }


     
        /// <summary>
        /// One map is shared by all instances and is read in both directions. MapByKey turns a
        /// settings value into this enum in Set_FromProfile, and MapByValue turns the selected
        /// combo key back in Set_ToProfile.
        /// </summary>
        public static Shared.Helpers.TypeMapper<RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap = new Shared.Helpers.TypeMapper<RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm, eHashAlgorithm>();

        /// <summary>
        /// Runs once before the type is first used, so the map is filled before any instance calls
        /// Set_FromProfile or Set_ToProfile.
        /// </summary>
        static GeneralSettings_ViewModel()
        {
            Init_HashAlgorithm();
        }

        /// <summary>
        /// A new hash algorithm needs three things: a pair here, a member in eHashAlgorithm, and a
        /// combo item in the constructor. All three are needed because Set_FromProfile looks the
        /// mapped value up among the combo items.
        /// </summary>
        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm.SHA1, eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm.SHA256, eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm.SHA384, eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eHashAlgorithm.SHA512, eHashAlgorithm.SHA512);
        }

        public System.Collections.ObjectModel.ObservableCollection<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }

        public System.Action Action_UpdateDataBetweenViews;

        public PropertyModelView<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new PropertyModelView<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>>();

        public PropertyModelView<bool> FormEnableConversionPdfToPdfa_BeforeSign { get; set; } = new PropertyModelView<bool>();

        public System.Collections.ObjectModel.ObservableCollection<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>> FormPDFToPdfConvertType_SourceData { get; set; }

        public PropertyModelView<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>> FormPDFToPdfConvertType_SelectedItem { get; set; } = new PropertyModelView<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>>();

        public PropertyModelView<bool> FormEnableBackupConversionPdfToPdfa { get; set; } = new PropertyModelView<bool>();
       


        #endregion

        public GeneralSettings_ViewModel()
        {
            FormHashAlgorithm_SourceData = new System.Collections.ObjectModel.ObservableCollection<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>>();
            
            FormHashAlgorithm_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1", false));
            FormHashAlgorithm_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            FormHashAlgorithm_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            FormHashAlgorithm_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));
            // Index 1 is SHA256 because of the order of the four Add calls above, so a fresh form
            // shows SHA256 until Set_FromProfile runs.
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData[1];


            // Eight PDF/A variants are listed. The settings enum's None value is not among them,
            // so None is only written by Set_ToProfile when nothing is selected.
            FormPDFToPdfConvertType_SourceData = new System.Collections.ObjectModel.ObservableCollection<WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>>();
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA1a, "PDFA1a"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA1b, "PDFA1b"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA2a, "PDFA2a"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA2b, "PDFA2b"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA2u, "PDFA2u"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA3a, "PDFA3a"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA3b, "PDFA3b"));
            FormPDFToPdfConvertType_SourceData.Add(new WPFHelpers.DataSources.WpfComboSourceItem<Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType>(Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.PdfA3u, "PDFA3u"));
            // The default selection is the first item, PdfA1a.
            FormPDFToPdfConvertType_SelectedItem.Value = FormPDFToPdfConvertType_SourceData[0];

        }

        /// <summary>
        /// Copies a profile's SignSettings into the form. Both combo lookups use FirstOrDefault, so
        /// a stored value with no matching item leaves that selection null. For example, a
        /// ConversionPdfToPdfaType of None has no item.
        /// </summary>
        public void Set_FromProfile(NSettings profile)
        {
            var d = profile.SignSettings;
            var hashType = HashAlgorithmMap.MapByKey(d.HashAlgorithm);
            
            FormeHashAlgorithm_SelectedItem.Value = this.FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);

            FormEnableBackupConversionPdfToPdfa.Value = d.EnablePdfToPdfa_BackupBeforeConversion;

            FormEnableConversionPdfToPdfa_BeforeSign.Value = d.EnableConversionPdfToPdfa_BeforeSign;
 
            FormPDFToPdfConvertType_SelectedItem.Value = FormPDFToPdfConvertType_SourceData.FirstOrDefault(x => x.Key == profile.SignSettings.ConversionPdfToPdfaType);
        }

        /// <summary>
        /// Writes the form back into the profile's existing SignSettings object. The hash selection
        /// is read through Value.Key, so a hash item is expected to be selected.
        /// </summary>
        public void Set_ToProfile(NSettings profile)
        {
            var d = profile.SignSettings;
            d.HashAlgorithm =HashAlgorithmMap.MapByValue(FormeHashAlgorithm_SelectedItem.Value.Key);
            d.EnablePdfToPdfa_BackupBeforeConversion = FormEnableBackupConversionPdfToPdfa.Value;
            d.EnableConversionPdfToPdfa_BeforeSign = FormEnableConversionPdfToPdfa_BeforeSign.Value;
            // A null conversion selection is stored as None. This round-trips: Set_FromProfile
            // then finds no item for None and leaves the selection null again.
            if (FormPDFToPdfConvertType_SelectedItem.Value != null) d.ConversionPdfToPdfaType = FormPDFToPdfConvertType_SelectedItem.Value.Key;
            else
            d.ConversionPdfToPdfaType = Classes.Settings.ProfileSettings.ZPMZ.SignSettingsVO.eConversionPdfToPdfaType.None;
        }
    }
}
