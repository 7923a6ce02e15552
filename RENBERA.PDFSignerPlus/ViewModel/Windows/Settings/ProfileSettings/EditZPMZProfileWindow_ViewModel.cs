/*
 * Backs the window that edits a ZPMZ profile. The view model keeps name, note and id itself and
 * lets a general-settings child and a TSP child handle the rest. Set_FromProfile copies a stored
 * profile into all three. SaveProfile validates, then Get_ProfileForSave collects everything into
 * a new profile, which the shared ZPMZ manipulator takes before the settings are saved. The Loaded
 * command hands the owner window to the children, and tab changes update the help link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ZPMZ;
using RENBERA.PDFSignerPlus.Utils;
using static System.Net.Mime.MediaTypeNames;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
    class EditZPMZProfileWindow_ViewModel : EditBaseProfileWindow_ViewModel
    {
        #region Members

        /// <summary>
        /// Starts as Guid.Empty and takes the loaded profile's id in Set_FromProfile.
        /// Get_ProfileForSave copies it into the profile passed to UpdateProfile.
        /// </summary>
        private Guid _profileId = Guid.Empty;
        private bool _profileWasSaved = false;

        /// <summary>
        /// Only the success path of SaveProfile sets this to true, after both the update and the
        /// settings save. Validation failures and exceptions keep it false.
        /// </summary>
        public bool ProfileWasSaved
        { get { return _profileWasSaved; } }

        private string _profileName;
        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                // Changing the name also notifies IsEnabled_ProfileName, whose getter returns true
                // in every case.
                _profileName = value;
                OnPropertyChanged("ProfileName");
                OnPropertyChanged("IsEnabled_ProfileName");
            }
        }

        public bool IsEnabled_ProfileName
        { get { return true; } }

        public PropertyModelViewMvvM<string> Note { get; set; } = new PropertyModelViewMvvM<string>();

        private int _selectedTabIndex = 0;

        /// <summary>
        /// SaveProfile writes 1 here to switch to the TSP tab when its validation fails.
        /// </summary>
        public int SelectedTabIndex
            {
                get { return _selectedTabIndex; }
                set
                {
                    _selectedTabIndex = value;
                    OnPropertyChanged("SelectedTabIndex");
                }
            }

            private GeneralSettings_ViewModel _genericSettings;

            public GeneralSettings_ViewModel GenericSettings
            {
                get { return _genericSettings; }
                set
                {
                    _genericSettings = value;
                    OnPropertyChanged("GenericSettings");
                }
            }


            private TSPSettings_ViewModel _tspSettings;

            public TSPSettings_ViewModel TSPSettings
            {
                get { return _tspSettings; }
                set
                {
                    _tspSettings = value;
                    OnPropertyChanged("TSPSettings");
                }
            }

            public ICommand Command_WindowLoaded { get; private set; }
            public ICommand SaveProfileCommand { get; private set; }
            public ICommand TabSelectionChangeCommand { get; private set; }

            #endregion

            #region Lifecycle

            /// <summary>
            /// Command creation comes first, then SharedCommandsInit, then the two children. The
            /// help link is set to the General page before any tab is selected.
            /// </summary>
            public EditZPMZProfileWindow_ViewModel() : base()
            {
                SaveProfileCommand = new RelayCommand<Window>(SaveProfile);
                TabSelectionChangeCommand = new RelayCommand<SelectionChangedEventArgs>(TabControl_SelectionChanged);
                Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);

                SharedCommandsInit();


                GenericSettings = new GeneralSettings_ViewModel();
                TSPSettings = new TSPSettings_ViewModel();

                Helper_Update_UrlHelper("General");
                return;
            }


            /// <summary>
            /// Header fields are copied here. GenericSettings and TSPSettings then each read their
            /// own part of the same profile.
            /// </summary>
            public void Set_FromProfile(ProfileZPMZVO profile)
            {
                ProfileName = profile.Name;
                Note.Value = profile.Note;
                _profileId = profile.ProfileId;

                // Fill settings
                GenericSettings.Set_FromProfile(profile);
                TSPSettings.Set_FromProfile(profile);

                return;
            }

            /// <summary>
            /// Sets the name alone and leaves the id, note and child settings unchanged.
            /// </summary>
            public void Set_FromProfileName(string name)
            {
                ProfileName = name;
                return;
            }

            public void Set_FromNote(string note)
            {
                Note.Value = note;
                return;
            }

            /// <summary>
            /// A new profile object is made on each call, so the loaded one is not modified. The
            /// children write their settings after the header fields are set.
            /// </summary>
            private ProfileZPMZVO Get_ProfileForSave()
            {
                ProfileZPMZVO profile = new ProfileZPMZVO();

                profile.Name = ProfileName;
                profile.Note = Note.Value;
                profile.ProfileId = _profileId;

                GenericSettings.Set_ToProfile(profile);
                TSPSettings.Set_ToProfile(profile);

                return profile;
            }

            #endregion

            //##############################################################	
            #region Communication with parent window

            protected override void Command_WindowCloseClick(Window window)
            {
                base.Command_WindowCloseClick(window);
                return;
            }

            #endregion

            //##############################################################	
            #region Form Actions

            private void TabControl_SelectionChanged(SelectionChangedEventArgs e)
            {
                // SelectionChanged events bubbling from controls inside a tab carry items that are
                // not TabItems. The cast returns null and the event is dropped. Only the first
                // added item is examined.
                if (e.AddedItems.Count > 0)
                {
                    TabItem item = e.AddedItems[0] as TabItem;

                    if (item != null)
                    {
                        Helper_Update_UrlHelper(item.Name);
                    }
                }
                return;
            }

            private void Helper_Update_UrlHelper(string tabName)
            {
                // The tab's Name is matched against "General" and "TSP" without regard to case.
                // Any other name leaves the help link unchanged.
                if (string.Compare(tabName, "General", true) == 0)
                {
                    Set_UrlHelp("https://www.signer-help.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-vybrat-profil-obecne/");
                }
                else if (string.Compare(tabName, "TSP", true) == 0)
                {
                    Set_UrlHelp("https://www.signer-help.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-casove-razitko/");
                }

                return;
            }
            #endregion


            //##############################################################	
            #region Form Actions

            private void SaveProfile(Window window)
            {
                try
                {

                    // The TSP fields are checked before the name. If both are wrong, the user sees
                    // only the TSP tab and no name dialog.
                    if (!_tspSettings.Validate())
                    {
                        SelectedTabIndex = 1; // FORCE ACTIVATION OF THE RELEVANT TAB
                        return;
                    }

                    if (!Validate_General())
                    {
                        return;
                    }

                    ProfileZPMZVO profile = Get_ProfileForSave();

                    // UpdateProfile is called before SaveSettings. If SaveSettings then throws,
                    // the catch runs after the update and ProfileWasSaved stays false.
                    RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.ZPMZManipulator.UpdateProfile(profile);
                    RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.SaveSettings();

                    _profileWasSaved = true;

                    // With a null window the profile is still saved, and no window closes.
                    if (window != null)
                    {
                        window.Close();
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions from building or saving the profile are logged and shown in a
                    // dialog, and the window stays open.
                    LogGlobal.Get().LogError(ex);

                    GlobalDialogs.Show_InfoDialog("Nasala chyba během ukládání");
                }

                return;
            }


            #endregion

            //##############################################################	
            #region External Actions

            private void Command_WindowLoaded_Action()
        {
            // Gives both children the OwnerWindow from the base class once the window has loaded.
            // Before that they have no owner from this class.
            _genericSettings.OwnerWindow = OwnerWindow;
            _tspSettings.OwnerWindow = OwnerWindow;
            return;
        }
        #endregion

        #region Validation
        private bool Validate_General()
        {
            // Names that are null, empty or only whitespace are refused with a dialog. For
            // example, " " fails and "Z" passes.
            if (string.IsNullOrWhiteSpace(ProfileName))
            {
                GlobalDialogs.Show_InfoDialog("Vyplňte prosím název profilu");
                return false;
            }


            return true;
        }
        #endregion
    }
}
