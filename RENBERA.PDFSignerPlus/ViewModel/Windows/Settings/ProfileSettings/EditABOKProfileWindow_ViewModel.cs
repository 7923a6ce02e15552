/*
 * Edits one ABOK profile in a dialog window. The caller fills the form through Set_FromProfile or
 * the separate name and note setters, and the GeneralSettings_ViewModel child holds every other
 * field. The save command validates the name, builds a new ProfileABOKVO from the form and the
 * child, passes it to the shared profile settings' ABOK manipulator, writes the settings and
 * closes the window. After the window closes, the caller can read ProfileWasSaved to learn whether
 * that whole sequence finished. The help link follows the selected tab, and only a tab named
 * "General" sets one.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ABOK;
using System;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
    class EditABOKProfileWindow_ViewModel : EditBaseProfileWindow_ViewModel
    {
        /// <summary>
        /// Taken from the loaded profile so that the saved object keeps the same id; if
        /// Set_FromProfile is never called it stays Guid.Empty.
        /// </summary>
        private Guid _profileId;
        /// <summary>
        /// Becomes true only after UpdateProfile and SaveSettings have both returned without
        /// throwing; a failed or cancelled save leaves it false.
        /// </summary>
        private bool _profileWasSaved;
        private string _profileName;

        public bool ProfileWasSaved
        {
            get { return _profileWasSaved; }
        }

        public string ProfileName
        {
            get { return _profileName; }
            // Also raises IsEnabled_ProfileName so that bindings to it are re-read, even though
            // that property always returns true.
            set
            {
                _profileName = value;
                OnPropertyChanged("ProfileName");
                OnPropertyChanged("IsEnabled_ProfileName");
            }
        }

        public bool IsEnabled_ProfileName { get { return true; } }

        public PropertyModelViewMvvM<string> Note { get; set; } = new PropertyModelViewMvvM<string>();

        public PropertyModelViewMvvM<int> SelectedTabIndex { get; set; } = new PropertyModelViewMvvM<int>();

        public PropertyModelViewMvvM<GeneralSettings_ViewModel> GenericSettings { get; set; } =
            new PropertyModelViewMvvM<GeneralSettings_ViewModel>();


        public System.Windows.Input.ICommand Command_WindowLoaded { get; private set; }

        public System.Windows.Input.ICommand SaveProfileCommand { get; private set; }
        public System.Windows.Input.ICommand TabSelectionChangeCommand { get; private set; }


        public EditABOKProfileWindow_ViewModel()
        {
            SaveProfileCommand = new RelayCommand<Window>(SaveProfile);
            TabSelectionChangeCommand = new RelayCommand<SelectionChangedEventArgs>(TabControl_SelectionChanged);
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);

            SharedCommandsInit();

            // The child must exist before Set_FromProfile, Get_ProfileForSave or the window-loaded
            // command run, since all of them use GenericSettings.Value without a null check.
            GenericSettings.Value = new GeneralSettings_ViewModel();

            // Sets the General help link at construction, before any tab selection event has
            // arrived.
            Helper_Update_UrlHelper("General");
        }


        public void Set_FromProfileName(string name)
        {
            ProfileName = name;
        }

        public void Set_FromNote(string note)
        {
            Note.Value = note;
        }

        /// <summary>
        /// Overwrites the name, note and id and then lets the child copy its own fields; the
        /// profile argument must not be null.
        /// </summary>
        public void Set_FromProfile(ProfileABOKVO profile)
        {
            ProfileName = profile.Name;
            Note.Value = profile.Note;
            _profileId = profile.ProfileId;

            GenericSettings.Value.Set_FromProfile(profile);
        }

        /// <summary>
        /// Builds a new object rather than changing the loaded one; the id from Set_FromProfile
        /// ties it to the stored profile, and the child then writes its settings into it.
        /// </summary>
        private ProfileABOKVO Get_ProfileForSave()
        {
            var ret = new ProfileABOKVO
            {
                Name = ProfileName,
                Note = Note.Value,
                ProfileId = _profileId,
            };

            GenericSettings.Value.Set_ToProfile(ret);

            return ret;
        }

        #region Custom Event
        protected override void Command_WindowCloseClick(Window window)
        {
            base.Command_WindowCloseClick(window);
        }
        #endregion

        #region TabControl
        /// <summary>
        /// Only the first newly selected item counts, and only when it is a TabItem; its Name, not
        /// its header, is passed on.
        /// </summary>
        private void TabControl_SelectionChanged(SelectionChangedEventArgs e)
        {

            if (e.AddedItems.Count > 0)
            {
                var selectedTab = e.AddedItems[0] as TabItem;
                if (selectedTab != null)
                {
                    Helper_Update_UrlHelper(selectedTab.Name);
                }
            }
        }

        #endregion

        #region Url Help
        /// <summary>
        /// The comparison ignores case, so "general" also matches; any other tab name leaves the
        /// previous help link in place.
        /// </summary>
        private void Helper_Update_UrlHelper(string tabName)
        {
            if (string.Compare(tabName, "General", true) == 0)
            {
                Set_UrlHelp("https://www.docs-portal.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-vybrat-profil-obecne/");
            }

        }
        #endregion

        #region Save Profile
        /// <summary>
        /// A validation failure returns with the window still open so the user can correct the
        /// form. An exception is logged and reported in a dialog, and the window stays open with
        /// ProfileWasSaved still false.
        /// </summary>
        private void SaveProfile(Window window)
        {
            try
            {
                if (!Validate_General())
                    return;


                var profile = Get_ProfileForSave();
                global::RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.ABOKManipulator.UpdateProfile(profile);
                // Runs after UpdateProfile, so the settings that are written already contain the
                // edited profile.
                global::RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.SaveSettings();

                _profileWasSaved = true;

                window?.Close();
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError(ex);
                GlobalDialogs.Show_InfoDialog("Nasala chyba během ukládání");
            }
        }
        #endregion


        /// <summary>
        /// Hands this window's OwnerWindow to the general-settings child once the window has
        /// loaded.
        /// </summary>
        private void Command_WindowLoaded_Action()
        {
            GenericSettings.Value.OwnerWindow = OwnerWindow;
        }

        #region Validates
        /// <summary>
        /// Checks only the profile name; an empty or whitespace-only name is rejected with a
        /// dialog.
        /// </summary>
        private bool Validate_General()
        {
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
