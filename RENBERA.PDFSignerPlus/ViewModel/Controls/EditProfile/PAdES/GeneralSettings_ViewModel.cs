/*
 * Backs the form for a PAdES profile's general signing settings, with bindable properties,
 * combo-box sources and one lock command. The constructor builds the combo sources and defaults,
 * and Set_FromProfile then copies a profile's SignSettings into the form. Set_ToProfile writes the
 * form back into the same SignSettings. Hash algorithms are translated through the static
 * HashAlgorithmMap, and the document conversion type through ProfileMapping.ConversionPdfTypeMap.
 * The PDF-to-PDF conversion fields are loaded and saved only when the LT_Signatures feature is
 * present.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Enums;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GemBox.Document;
using GemBox.Pdf.Forms;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES

{
    public class GeneralSettings_ViewModel : CustomBaseViewModel
    {
        #region Enums

        /// <summary>
        /// Local counterpart of SignSettingsVO.eHashAlgorithm; every member needs a pair in
        /// Init_HashAlgorithm so the HashAlgorithmMap lookups in Set_FromProfile and Set_ToProfile
        /// can find it.
        /// </summary>
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }
        #endregion

        #region Properties
        public PropertyModelView<Boolean> FormCreateBackupBeforeSign { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<Boolean> FormLockFormFields { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<Boolean> FormLockDocument { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<String> FormSignReason { get; set; } = new PropertyModelView<string>();
        public PropertyModelView<String> FormSignLocation { get; set; } = new PropertyModelView<string>();
        public PropertyModelView<Boolean> FormEnableConversionDocToPdf_BeforeSign { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<Boolean> FormEnableConversionPdfToPdf_BeforeSign { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<Boolean> FormForcePKCS_PSS15 { get; set; } = new PropertyModelView<bool>();
        /// <summary>
        /// Set once in the constructor from the LT_Signatures feature and not re-read afterwards.
        /// </summary>
        public PropertyModelView<Boolean> AllowPdfToPdf { get; set; } = new PropertyModelView<bool>();

        /// <summary>
        /// The constructor hooks Action_WasSet on this property to forward to
        /// Action_UpdateDataBetweenViews, so other views can be told when this flag changes.
        /// </summary>
        public PropertyModelView<Boolean> Form_CompatibileWithPDFA { get; set; } = new PropertyModelView<bool>();

        #region Sources Datas

        /// <summary>
        /// Each source collection is filled in the constructor, and each selected item holds an
        /// instance from its collection; profile loading picks the item by Key, which yields null
        /// if no item has that key.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eHashAlgorithm>>();

        public ObservableCollection<WpfComboSourceItem<PdfConformanceLevel>> FormPDFConvertType_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<PdfConformanceLevel>> FormPDFConvertType_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<PdfConformanceLevel>>();

        public ObservableCollection<WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>> FormPDFToPdfConvertType_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>> FormPDFToPdfConvertType_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>>();


        #endregion
        #endregion

        #region Commands

        public ICommand Command_FormDocumentLockChecked { get; private set; }
        #endregion

        #region Validation

        /// <summary>
        /// Resolved from the container in the constructor and queried for LT_Signatures by the
        /// constructor and by both Set methods.
        /// </summary>
        private ISettingsAppFeatures _settingsAppFeatures;



        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used, so the shared HashAlgorithmMap is filled before
        /// any instance maps a hash algorithm.
        /// </summary>
        static GeneralSettings_ViewModel()
        {
            Init_HashAlgorithm();
        }

        public GeneralSettings_ViewModel()
        {
            // Resolved first because AllowPdfToPdf is set from it further down in this
            // constructor.
            this._settingsAppFeatures = SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>();


            this.FormHashAlgorithm_SourceData = new();
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1", false));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));
            // Index 1 is SHA256, the default until Set_FromProfile replaces it.
            this.FormeHashAlgorithm_SelectedItem.Value = this.FormHashAlgorithm_SourceData[1];
            // PDF Convertor Types
            this.FormPDFConvertType_SourceData = new();
            // Entry for PdfConformanceLevel.None, selected by default at index 0, so a new form
            // starts with no conformance level chosen.
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.None, "Nevybrán"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA1a, "PDFA1a"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA1b, "PDFA1b"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA2a, "PDFA2a"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA2b, "PDFA2b"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA2u, "PDFA2u"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA3a, "PDFA3a"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA3b, "PDFA3b"));
            this.FormPDFConvertType_SourceData.Add(new WpfComboSourceItem<PdfConformanceLevel>(PdfConformanceLevel.PdfA3u, "PDFA3u"));
            this.FormPDFConvertType_SelectedItem.Value = this.FormPDFConvertType_SourceData[0];
            // PDF to PDF

            this.FormPDFToPdfConvertType_SourceData = new();
            // This list has no None entry, and its keys are SignSettingsVO.eConversionPdfToPdfType
            // values used directly, so no mapper is needed when loading or saving; the default at
            // index 0 is PdfA1a.
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA1a, "PDFA1a"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA1b, "PDFA1b"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA2a, "PDFA2a"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA2b, "PDFA2b"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA2u, "PDFA2u"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA3a, "PDFA3a"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA3b, "PDFA3b"));
            this.FormPDFToPdfConvertType_SourceData.Add(new WpfComboSourceItem<SignSettingsVO.eConversionPdfToPdfType>(SignSettingsVO.eConversionPdfToPdfType.PdfA3u, "PDFA3u"));

            this.FormPDFToPdfConvertType_SelectedItem.Value = this.FormPDFToPdfConvertType_SourceData[0];


            this.AllowPdfToPdf.Value = this._settingsAppFeatures.HasFeature(eFeatureType.LT_Signatures);
            // Forwards through the null-conditional call, so nothing happens while no listener is
            // attached.
            this.Form_CompatibileWithPDFA.Action_WasSet = () =>
            {
                this.Action_UpdateDataBetweenViews?.Invoke();
            };


            // Called last, after all properties exist, so the command is ready when the view binds
            // to it.
            this.CommandsInit();
        }


        #endregion


        #region Commands

        private void CommandsInit()
        {
            this.Command_FormDocumentLockChecked = new RelayCommand(this.Command_FormDocumentLockCheckedAction);
        }

        /// <summary>
        /// Only turns the form-field lock on, never off: LockDocument true with LockFormFields
        /// false gives true, while LockDocument false with LockFormFields true keeps true.
        /// </summary>
        private void Command_FormDocumentLockCheckedAction()
        {
            this.FormLockFormFields.Value = this.FormLockDocument.Value || this.FormLockFormFields.Value;
        }
        #endregion

        #region
        /// <summary>
        /// Static and public, so all instances share the one mapper; the same indexer is used from
        /// SignSettingsVO values in Set_FromProfile and from local values in Set_ToProfile.
        /// </summary>
        public static TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap = new TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm>();

        /// <summary>
        /// Public field invoked only when non-null; assign it to react to changes in the PDF/A
        /// compatibility flag.
        /// </summary>
        public Action Action_UpdateDataBetweenViews;

        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA1, eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA256, eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA384, eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA512, eHashAlgorithm.SHA512);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Expects the constructor to have filled the source collections, since the selections are
        /// found in them by key.
        /// </summary>
        public void Set_FromProfile(ProfilePAdESVO profile)
        {
            var ss = profile.SignSettings;

            this.FormCreateBackupBeforeSign.Value = ss.CreateBackupBeforeSign;
            this.FormLockFormFields.Value = ss.LockFormFields;
            this.FormLockDocument.Value = ss.LockDocument;
            // Two steps: the stored enum is mapped to the local enum, then the matching combo item
            // is searched for by that key.
            var hashType = HashAlgorithmMap[ss.HashAlgorithm];
            this.FormeHashAlgorithm_SelectedItem.Value = this.FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);

            // Same two-step pattern for the document conversion type, with the mapping taken from
            // ProfileMapping.
            var convertDocumentType = ProfileMapping.ConversionPdfTypeMap[ss.ConversionPdfType];
            this.FormPDFConvertType_SelectedItem.Value = this.FormPDFConvertType_SourceData.FirstOrDefault(x => x.Key == convertDocumentType);

            this.FormSignReason.Value = ss.SignReason;
            this.FormSignLocation.Value = ss.SignLocation;

            this.FormEnableConversionDocToPdf_BeforeSign.Value = ss.EnableConversionDocToPdf_BeforeSign;
            var has_feature_lt = this._settingsAppFeatures.HasFeature(eFeatureType.LT_Signatures);
            // Without the feature, the PDF-to-PDF form fields keep their constructor defaults,
            // false and PdfA1a.
            if (has_feature_lt)
            {
                this.FormEnableConversionPdfToPdf_BeforeSign.Value = ss.EnableConversionPdfToPdf_BeforeSign;
                this.FormPDFToPdfConvertType_SelectedItem.Value = this.FormPDFToPdfConvertType_SourceData.FirstOrDefault(x => x.Key == ss.ConversionPdfToPdfType);
            }

            this.FormForcePKCS_PSS15.Value = ss.ForcePKCS_PSS15;
            // Assigned last, so any Action_WasSet callback this triggers sees all other fields
            // already loaded.
            this.Form_CompatibileWithPDFA.Value = ss.CompatibleWithPDFA;
        }

        /// <summary>
        /// Reads .Value.Key on the three selected items without a check, so each selection must be
        /// non-null before saving.
        /// </summary>
        public void Set_ToProfile(ProfilePAdESVO profile)
        {
            var ss = profile.SignSettings;

            ss.CreateBackupBeforeSign = this.FormCreateBackupBeforeSign.Value;

            ss.LockFormFields = this.FormLockFormFields.Value;
            ss.LockDocument = this.FormLockDocument.Value;
            // Reverse lookup: the local enum key is mapped back to the SignSettingsVO hash
            // algorithm value.
            ss.HashAlgorithm = HashAlgorithmMap[this.FormeHashAlgorithm_SelectedItem.Value.Key];

            ss.ConversionPdfType = ProfileMapping.ConversionPdfTypeMap[this.FormPDFConvertType_SelectedItem.Value.Key];
            ss.SignReason = this.FormSignReason.Value;
            ss.SignLocation = this.FormSignLocation.Value;


            ss.EnableConversionDocToPdf_BeforeSign = this.FormEnableConversionDocToPdf_BeforeSign.Value;
            var has_feature_lt = this._settingsAppFeatures.HasFeature(eFeatureType.LT_Signatures);
            // Without the feature, the profile's stored PDF-to-PDF values are left untouched
            // instead of being overwritten with form defaults.
            if (has_feature_lt)
            {
                ss.EnableConversionPdfToPdf_BeforeSign = this.FormEnableConversionPdfToPdf_BeforeSign.Value;
                ss.ConversionPdfToPdfType = this.FormPDFToPdfConvertType_SelectedItem.Value.Key;
            }

            ss.ForcePKCS_PSS15 = this.FormForcePKCS_PSS15.Value;
            // Copies the PDF/A flag back directly; the update callback takes no part in saving.
            ss.CompatibleWithPDFA = this.Form_CompatibileWithPDFA.Value;
        }

        #endregion

    }
}
