/*
 * Backs the window that edits a PAdES signing profile, with one child view model per tab: general,
 * timestamp (TSP), signature appearance and encryption. Set_FromProfile spreads a ProfilePAdESVO
 * across the tabs. Save runs validation, then Get_ProfileForSave collects the tabs back into a new
 * VO, which is passed to the shared profile settings and persisted. The signature type is not
 * edited in this window: it is read from the loaded profile and written back as it was, and it
 * decides whether the timestamp tab is shown and required. Switching tabs changes the help address
 * by the tab's name.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;
using System;
using System.Windows;
using System.Windows.Controls;
using static RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES.SignSettingsVO;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
    internal class EditPAdESProfileWindow_ViewModel : EditBaseProfileWindow_ViewModel
    {
        /// <summary>
        /// Copied from the loaded profile and written into the saved one unchanged; stays
        /// Guid.Empty if Set_FromProfile is never called.
        /// </summary>
        private Guid _profileId;
        /// <summary>
        /// Set only after the profile was updated and settings saved without an exception, so a
        /// caller can check ProfileWasSaved once the window has closed.
        /// </summary>
        private bool _profileWasSaved;
        /// <summary>
        /// Holds eSigType's default value until Set_FromProfile runs; no tab writes it, so
        /// Get_ProfileForSave returns exactly what was loaded.
        /// </summary>
        private eSigType _signType;
        private string _profileName;
        private int _selectedTabIndex;

        private GeneralSettings_ViewModel _genericSettings;
        private TSPSettings_ViewModel _tspSettings;
        private SignLookSettings_ViewModel _signLookSettings;
        private EncryptSettings_ViewModel _encryptSettings;

        public bool ProfileWasSaved { get { return _profileWasSaved; } }

        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                _profileName = value;
                OnPropertyChanged(nameof(ProfileName));
                // Raised alongside ProfileName so bindings re-read the enabled flag, even though
                // the flag is currently constant.
                OnPropertyChanged(nameof(IsEnabled_ProfileName));
            }
        }

        public bool IsEnabled_ProfileName { get { return true; } }

        #region TabView

        /// <summary>
        /// Validation writes this to bring the failing tab into view: 1 for the timestamp tab and 2
        /// for the appearance tab.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public GeneralSettings_ViewModel GenericSettings
        {
            get { return _genericSettings; }
            set
            {
                _genericSettings = value;
                OnPropertyChanged(nameof(GenericSettings));
            }
        }

        public TSPSettings_ViewModel TSPSettings
        {
            get { return _tspSettings; }
            set
            {
                _tspSettings = value;
                OnPropertyChanged(nameof(TSPSettings));
            }
        }

        public SignLookSettings_ViewModel SignLookSettings
        {
            get { return _signLookSettings; }
            set
            {
                _signLookSettings = value;
                OnPropertyChanged(nameof(SignLookSettings));
            }
        }

        public EncryptSettings_ViewModel EncryptSettings
        {
            get { return _encryptSettings; }
            set
            {
                _encryptSettings = value;
                OnPropertyChanged(nameof(EncryptSettings));
            }
        }

        #endregion

        #region Commands

        public System.Windows.Input.ICommand Command_WindowLoaded { get; private set; }
        public System.Windows.Input.ICommand SaveProfileCommand { get; private set; }
        public System.Windows.Input.ICommand TabSelectionChangeCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Note uses the Mvvm wrapper while the other two use PropertyModelView; all three are read
        /// and written through their Value.
        /// </summary>
        public PropertyModelViewMvvM<string> Note { get; set; } = new PropertyModelViewMvvM<string>();
        /// <summary>
        /// True only when the loaded signature type is PAdES_LT or PAdES_T.
        /// </summary>
        public PropertyModelView<bool> Show_TSPSettings { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<string> WindowTitle { get; set; } = new PropertyModelView<string>();

        #endregion

        #region Constructor

        public EditPAdESProfileWindow_ViewModel() : base()
        {
            // The Window comes in as the command parameter so SaveProfile can close it; a null
            // parameter just skips closing.
            SaveProfileCommand = new RelayCommand<Window>(SaveProfile);
            TabSelectionChangeCommand = new RelayCommand<SelectionChangedEventArgs>(TabControl_SelectionChanged);
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);

            SharedCommandsInit();

            // General
            GenericSettings = new GeneralSettings_ViewModel();
            // TSP
            TSPSettings = new TSPSettings_ViewModel();
            // SignLook
            SignLookSettings = new SignLookSettings_ViewModel();
            //Encrypt
            EncryptSettings = new EncryptSettings_ViewModel();

            // Base data for gui
            Helper_Update_UrlHelper("General");

            // Set callback for update Data per each view (After update data in one view)
            GenericSettings.Action_UpdateDataBetweenViews = () => { UpdatePropertiesBetweenViews(); };

            UpdatePropertiesBetweenViews();

            // Runs again at the end of Set_FromProfile, because _signType holds the profile's real
            // type only after loading.
            Set_WindowTitle();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// From profile VO set to window
        /// </summary>
        public void Set_FromProfile(ProfilePAdESVO profile)
        {
            // Name and note are set first, then each tab reads its own part of the same profile
            // object.
            ProfileName = profile.Name;
            Note.Value = profile.Note;
            _profileId = profile.ProfileId;

            // General
            GenericSettings.Set_FromProfile(profile);
            // TSP
            TSPSettings.Set_FromProfile(profile);
            // SignLook
            SignLookSettings.Set_FromProfile(profile);
            //Encrypt
            EncryptSettings.Set_FromProfile(profile);

            // Example: a PAdES_Basic profile gives Show_TSPSettings false; PAdES_T or PAdES_LT
            // gives true.
            _signType = profile.SignSettings.SigType;
            Show_TSPSettings.Value = _signType == eSigType.PAdES_LT || _signType == eSigType.PAdES_T;

            UpdatePropertiesBetweenViews();

            Set_WindowTitle();
        }

        public void Set_FromProfileName(string name)
        {
            ProfileName = name;
        }

        public void Set_FromNote(string note)
        {
            Note.Value = note;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// From window values set to profile VO
        /// </summary>
        private ProfilePAdESVO Get_ProfileForSave()
        {
            // A fresh VO is built rather than reusing the loaded one, so only what the tabs write
            // plus name, note and id end up in it.
            ProfilePAdESVO ret = new ProfilePAdESVO();
            ret.Name = ProfileName;
            ret.Note = Note.Value;
            ret.ProfileId = _profileId;

            // General
            GenericSettings.Set_ToProfile(ret);
            // TSP
            TSPSettings.Set_ToProfile(ret);
            // SignLook
            SignLookSettings.Set_ToProfile(ret);
            //Encrypt
            EncryptSettings.Set_ToProfile(ret);

            // Assigned after the tab setters so the loaded type wins over anything a tab put into
            // SignSettings.SigType.
            ret.SignSettings.SigType = _signType;

            return ret;
        }

        #endregion

        #region Events

        /// <summary>
        /// Hook event of close icon
        /// </summary>
        protected override void Command_WindowCloseClick(Window window)
        {
            // The base close handler runs first, then the appearance preview is closed and its
            // notification unregistered.
            base.Command_WindowCloseClick(window);
            SignLookSettings.Close_SignLook();
            SignLookSettings.UnRegister_Notification();
        }

        private void TabControl_SelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event and can arrive from inner selectors; only a
            // TabItem as the first added item changes the help address.
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is TabItem item)
                {
                    Helper_Update_UrlHelper(item.Name);
                }
            }
        }

        private void Helper_Update_UrlHelper(string tabName)
        {
            // Matched case-insensitively against the TabItem's Name; an unknown name leaves the
            // previous help address in place.
            if (string.Compare(tabName, "General", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-vybrat-profil-obecne/");
            }
            else if (string.Compare(tabName, "TSP", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-casove-razitko/");
            }
            else if (string.Compare(tabName, "SignLook", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-vzhled-podpisu/");
            }
            else if (string.Compare(tabName, "Encrypt", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-sifrovani-souboru/");
            }
        }

        private void SaveProfile(Window window)
        {
            try
            {
                // Validators show their own messages and switch tabs, so a failed check returns
                // silently here.
                if (Validate() == false)
                {
                    return;
                }

                var saveProfile = Get_ProfileForSave();
                // Updates the in-memory profile list first, then SaveSettings persists it; if
                // either throws, the catch logs it, shows a dialog and _profileWasSaved stays
                // false.
                RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.PAdESManipulator.UpdateProfile(saveProfile);
                RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.SaveSettings();
                _profileWasSaved = true;
                // The appearance preview is closed before the window itself is closed.
                SignLookSettings.Close_SignLook();

                if (window != null)
                {
                    window.Close();
                }
            }
            catch (System.Exception e)
            {
                LogGlobal.Get().LogError(e);
                GlobalDialogs.Show_InfoDialog("Nasala chyba během ukládání");
            }
        }

        /// <summary>
        /// Validacni metoda ktera proveda validaci vsech property ktere nejsou validovany diky vazbe na edit box atp...
        /// Taktiez validacia presunutie tabov na prislusnu zalozku
        /// </summary>
        private bool Validate()
        {
            // SignLook
            if (_signLookSettings.Validate() == false)
            {
                // Checks run in the order appearance, timestamp, general; the first failure stops
                // validation and selects its tab.
                SelectedTabIndex = 2;
                return false;
            }
            // TSP
            if (_tspSettings.Validate() == false)
            {
                SelectedTabIndex = 1;
                return false;
            }
            // General
            if (Validate_General() == false)
            {
                return false;
            }

            return true;
        }

        private void Command_WindowLoaded_Action()
        {
            // Each tab receives the base OwnerWindow when the loaded command fires, not in the
            // constructor.
            _genericSettings.OwnerWindow = OwnerWindow;
            _signLookSettings.OwnerWindow = OwnerWindow;
            _tspSettings.OwnerWindow = OwnerWindow;
            _encryptSettings.OwnerWindow = OwnerWindow;
        }

        /// <summary>
        /// Pro pripadne zaktualizovani property na view ktere se vztahuju k property na jinych view
        /// </summary>
        private void UpdatePropertiesBetweenViews()
        {

        }

        private bool Validate_General()
        {
            // Name is set
            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                GlobalDialogs.Show_InfoDialog("Vyplňte prosím název profilu");
                return false;
            }

            // A timestamp is required only for PAdES_LT and PAdES_T: the check fails if the TSP
            // form is disabled or has no selected item, and then the timestamp tab is selected.
            if (_signType == eSigType.PAdES_LT || _signType == eSigType.PAdES_T)
            {
                if (_tspSettings.FormTSPIsEnabled == false || _tspSettings.FormModel_TSP_SelectedItem.Value == null)
                {
                    GlobalDialogs.Show_InfoDialog("Není vybrané časové razítko");
                    SelectedTabIndex = 1;
                    return false;
                }
            }

            return true;
        }

        private void Set_WindowTitle()
        {
            // Only PAdES_Basic and PAdES_LT set a title; other types leave WindowTitle as it was.
            if (_signType == eSigType.PAdES_Basic)
            {
                WindowTitle.Value = "Editace PAdES Basic profilu";
            }
            if (_signType == eSigType.PAdES_LT)
            {
                WindowTitle.Value = "Editace PAdES LT profilu";
            }
        }
        #endregion
    }
}
