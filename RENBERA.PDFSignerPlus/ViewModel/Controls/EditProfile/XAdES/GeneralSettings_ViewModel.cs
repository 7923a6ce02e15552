/*
 * Backs the general XAdES profile editor: three combo boxes for hash algorithm, signature kind and
 * canonicalization method, plus a backup flag and an extension-name field. Each combo holds
 * members of enums nested in this class, and the static maps translate them to and from the
 * matching SignSettingsVO enums, pairing members of the same name. Set_FromProfile loads a
 * profile's sign settings into the selections and Set_ToProfile writes them back. Loading a
 * profile and the sign-kind command both recompute the flag that says whether External is chosen.
 * The constructor preselects SHA256, Enveloping and Canonical, so the form has a value before any
 * profile is loaded.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.Shared.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using System;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.XAdES
{
    class GeneralSettings_ViewModel : CustomBaseViewModel
    {
        public PropertyModelView<bool> FormCreateBackupBeforeSign { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<string> FormExtensionName { get; set; } = new PropertyModelView<string>();
        /// <summary>
        /// Items carry the local enum as Key and the text shown in the combo; loading picks the
        /// first item whose Key matches, so a repeated Key would never be selected.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eHashAlgorithm>>();

        public ObservableCollection<WpfComboSourceItem<eSignKind>> FormSignKind_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<eSignKind>> FormSignKind_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eSignKind>>();

        /// <summary>
        /// True only while the selected sign kind is External; only Update_SignKindChange sets it,
        /// and Set_FromProfile and Command_SignKindChanged call it.
        /// </summary>
        public PropertyModelView<bool> FormIsSignKind_ExternalSelect { get; set; } = new PropertyModelView<bool>();

        public ObservableCollection<WpfComboSourceItem<eCannonicalMethod>> FormCannonicalMethod_SourceData { get; set; }
        public PropertyModelView<WpfComboSourceItem<eCannonicalMethod>> FormCannonicalMethod_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<eCannonicalMethod>>();

        /// <summary>
        /// Each static map pairs a SignSettingsVO member with the local member of the same name.
        /// Field initializers run before the static constructor, so the maps exist when the Init_
        /// methods fill them, once for all instances.
        /// </summary>
        public static TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap = new TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm>();
        public static TypeMapper<SignSettingsVO.eSignKind, eSignKind> SignKindMap = new TypeMapper<SignSettingsVO.eSignKind, eSignKind>();
        public static TypeMapper<SignSettingsVO.eCanonizationMethod, eCannonicalMethod> CanonizationMethodMap = new TypeMapper<SignSettingsVO.eCanonizationMethod, eCannonicalMethod>();

        public Action Action_UpdateDataBetweenViews = null;
        public System.Windows.Input.ICommand Command_SignKindChanged { get; private set; }

        static GeneralSettings_ViewModel()
        {
            Init_HashAlgorithm();
            Init_SignKind();
            Init_CannonicalMethod();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettings_ViewModel" /> class.
        /// </summary>
        public GeneralSettings_ViewModel()
        {
            InitCommands();

            FormHashAlgorithm_SourceData = new ObservableCollection<WpfComboSourceItem<eHashAlgorithm>>();
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1", false));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));
            // Index 1 is SHA256, the default until a profile is loaded; the index depends on the
            // Add order above.
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData[1];

            FormSignKind_SourceData = new ObservableCollection<WpfComboSourceItem<eSignKind>>();
            FormSignKind_SourceData.Add(new WpfComboSourceItem<eSignKind>(eSignKind.Enveloping, "Obalující"));
            FormSignKind_SourceData.Add(new WpfComboSourceItem<eSignKind>(eSignKind.Enveloped, "Obalovaný"));
            FormSignKind_SourceData.Add(new WpfComboSourceItem<eSignKind>(eSignKind.External, "Externí"));
            // Index 0 is Enveloping, which matches the External flag starting as false.
            FormSignKind_SelectedItem.Value = FormSignKind_SourceData[0];

            FormCannonicalMethod_SourceData = new ObservableCollection<WpfComboSourceItem<eCannonicalMethod>>();
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.Canonical, "Bez komentářů"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.CanonicalExclusive, "Exkluzivní bez komentářů"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.CanonicalExclusiveWithComments, "Exkluzivní s komentáři"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.CanonicalMinimal, "Minimální"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.CanonicalWithComments, "S komentáři"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.CanonicalWithComments_1_1, "S komentáři verze 1.1"));
            FormCannonicalMethod_SourceData.Add(new WpfComboSourceItem<eCannonicalMethod>(eCannonicalMethod.Canonical_1_1, "Bez komentářů v 1.1"));
            // Index 0 is Canonical; the list is not in the enum's numeric order, which runs 1, 5,
            // 6, 7, 2, 4, 3 down the list.
            FormCannonicalMethod_SelectedItem.Value = FormCannonicalMethod_SourceData[0];
        }
        #region Map
        /// <summary>
        /// The hash, sign-kind and canonicalization maps each pair every local member exactly once
        /// (4, 3 and 7 pairs), so MapByValue in Set_ToProfile finds a pair for any item offered in
        /// the combos.
        /// </summary>
        static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA1, eHashAlgorithm.SHA1);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA256, eHashAlgorithm.SHA256);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA384, eHashAlgorithm.SHA384);
            HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA512, eHashAlgorithm.SHA512);

        }
        static void Init_SignKind()
        {
            SignKindMap.Add(SignSettingsVO.eSignKind.Enveloped, eSignKind.Enveloped);
            SignKindMap.Add(SignSettingsVO.eSignKind.Enveloping, eSignKind.Enveloping);
            SignKindMap.Add(SignSettingsVO.eSignKind.External, eSignKind.External);
        }
        static void Init_CannonicalMethod()
        {
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.Canonical, eCannonicalMethod.Canonical);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.CanonicalExclusive, eCannonicalMethod.CanonicalExclusive);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.CanonicalExclusiveWithComments, eCannonicalMethod.CanonicalExclusiveWithComments);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.CanonicalMinimal, eCannonicalMethod.CanonicalMinimal);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.CanonicalWithComments, eCannonicalMethod.CanonicalWithComments);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.CanonicalWithComments_1_1, eCannonicalMethod.CanonicalWithComments_1_1);
            CanonizationMethodMap.Add(SignSettingsVO.eCanonizationMethod.Canonical_1_1, eCannonicalMethod.Canonical_1_1);
        }
        #endregion
        private void InitCommands()
        {
            Command_SignKindChanged = new RelayCommand(Command_SignKindChanged_Action);
        }

        /// <summary>
        /// Takes no parameter and reads the current selection instead of any value passed by the
        /// command.
        /// </summary>
        private void Command_SignKindChanged_Action()
        {
            Update_SignKindChange();
        }

        /// <summary>
        /// Maps each profile enum to the local enum with MapByKey, then selects the combo item with
        /// that Key; if no item matches, FirstOrDefault leaves that selection null. Example:
        /// SignSettingsVO.eSignKind.External maps to eSignKind.External, which selects the third
        /// sign-kind item, and the closing Update_SignKindChange then sets the External flag to
        /// true.
        /// </summary>
        public void Set_FromProfile(ProfileXAdESVO profile)
        {
            var signSettings = profile.SignSettings;
            var hashType = HashAlgorithmMap.MapByKey(signSettings.HashAlgorithm);
            FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);
            FormExtensionName.Value = profile.SignSettings.XadesNameExtension;
            FormCreateBackupBeforeSign.Value = profile.SignSettings.CreateBackupBeforeSign;

            var signKind = SignKindMap.MapByKey(signSettings.SignKind);
            FormSignKind_SelectedItem.Value = FormSignKind_SourceData.FirstOrDefault(x => x.Key == signKind);

            var cannonicalMethod = CanonizationMethodMap.MapByKey(signSettings.CanonizationMethod);
            FormCannonicalMethod_SelectedItem.Value = FormCannonicalMethod_SourceData.FirstOrDefault(x => x.Key == cannonicalMethod);

            // Runs after the sign kind selection is set because it reads that selection.
            Update_SignKindChange();
        }
        /// <summary>
        /// Reverses the mapping with MapByValue on each selected item's Key; each selection must be
        /// non-null here, since .Value.Key is read without a check.
        /// </summary>
        public void Set_ToProfile(ProfileXAdESVO profile)
        {
            var signSettings = profile.SignSettings;
            signSettings.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;
            signSettings.HashAlgorithm = HashAlgorithmMap.MapByValue(FormeHashAlgorithm_SelectedItem.Value.Key);
            signSettings.CanonizationMethod = CanonizationMethodMap.MapByValue(FormCannonicalMethod_SelectedItem.Value.Key);
            signSettings.SignKind = SignKindMap.MapByValue(FormSignKind_SelectedItem.Value.Key);
            signSettings.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;
            signSettings.XadesNameExtension = FormExtensionName.Value;
        }

        /// <summary>
        /// Reads the selected sign kind's Key, so a null selection throws NullReferenceException;
        /// Refresh is called on the wrapper after the new value is assigned.
        /// </summary>
        void Update_SignKindChange()
        {
            FormIsSignKind_ExternalSelect.Value = FormSignKind_SelectedItem.Value.Key == eSignKind.External;
            FormIsSignKind_ExternalSelect.Refresh();
        }


        #region Pomocne enumy a struktury
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        public enum eSignKind
        {
            Enveloped,
            Enveloping,
            External,
        }
        /// <summary>
        /// Numbering starts at 1, so default(eCannonicalMethod) is 0 and names no member; the maps
        /// pair members directly, so these numbers play no part in translation.
        /// </summary>
        public enum eCannonicalMethod
        {
            Canonical = 1,
            CanonicalWithComments = 2,
            Canonical_1_1 = 3,
            CanonicalWithComments_1_1 = 4,
            CanonicalExclusive = 5,
            CanonicalExclusiveWithComments = 6,
            CanonicalMinimal = 7
        }
        #endregion
    }
}
