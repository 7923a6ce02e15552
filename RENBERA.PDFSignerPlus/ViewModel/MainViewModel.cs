/*
 * Main-window view model that ties certificate selection, the active signing profile, licence
 * state and a background file-signing worker to the bound UI. File requests come from the
 * open-file dialog or drag-and-drop. They are turned into a Message_StartSignFiles sent back to
 * this instance through the messenger, checked against licence and profile, and passed to
 * SignFilesWorker together with the selected certificate. Worker events drive the separate
 * progress view model through its own message token and end with a result dialog. Header text for
 * certificate, profile and licence lives in mutable helper objects that are changed in place and
 * then announced with OnPropertyChanged. Action_WindowLoaded must run once, from the window's load
 * command, before any signing.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Classes.SignFiles;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Enums;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.ViewModel.Controls;
using RENBERA.PDFSignerPlus.ViewModel.Controls.SignatureValidation;
using RENBERA.PDFSignerPlus.ViewModel.Dialogs;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Tools;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Dialogs;
using RENBERA.PDFSignerPlus.Views.Windows;
using RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Views.Windows.Tools;
using Microsoft.Win32;
using SBBaseClasses;
using SBX509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography.X509Certificates;

using RENBERA.Signing;
using RENBERA.Signing.Tools;

using SBUtils;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.Classes.Tools.AppLogProxies;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using System.Windows.Input;
using RENBERA.PDFSignerPlus.Properties;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Globals;
using Newtonsoft.Json;
using RENBERA.Signing.Helpers;
using RENBERA.PDFSignerPlus.Models.SignResultModels;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;

namespace RENBERA.PDFSignerPlus.ViewModel
{
    /// <summary>
    /// Most state here is changed from UI-thread callbacks. Background work (certificate-type
    /// detection, version checks, the startup delay) posts its results back through
    /// DispatcherHelper or the application Dispatcher.
    /// </summary>
    public class MainViewModel : BaseMainWindowViewModel
    {
        /// <summary>
        /// Notification name on the certificate-tuple message. NotificationMessageReceived applies
        /// a new selection only when the notification equals this value.
        /// </summary>
        public const string CONST_MessageAction_SelectedCert = "SelectedCert";
        /// <summary>
        /// Notification that cancels the running worker. Other view models send it with this
        /// instance's MessageTokenId.
        /// </summary>
        public const string CONST_MessageAction_CancelSigningFiles = "CancelSigningFiles";
        /// <summary>
        /// Notification that makes this view model rebuild the trial and licence text and the
        /// window title.
        /// </summary>
        public const string CONST_MessageAction_UpdateTrialInfo = "UpdateTrialInfo";
        public const string CONST_APPTittle = "2024 PDF Signer+ ";


        #region Public interface 
        /// <summary>
        /// Fingerprint of the current selection, or null when none is selected.
        /// Helper_ChooseCertificate hands it to the selection dialog as the starting choice.
        /// </summary>
        public string SelectedCertFingerprint
        {
            get
            {
                if (_selectedCertificate == null) return null;
                return SB_Utils.DigestToStr256(_selectedCertificate.Cert.Cert.GetHashSHA256());
            }
        }


        /// <summary>
        /// Progress view model bound in the main window. The constructor creates it with its own
        /// token, and the worker event handlers address it only by that token, never by calling it
        /// directly.
        /// </summary>
        public FileSignProgress_ViewModel FormFileSignProgressVM
        {
            get { return _fileSignProgressVM; }
            set
            {
                _fileSignProgressVM = value;
                this.OnPropertyChanged("FormFileSignProgressVM");
            }
        }

        /// <summary>
        /// Index of the selected tab, cast to and from eTabType. 0 is Signing and 1 is Validation,
        /// so the view's tab order has to match those enum values.
        /// </summary>
        public PropertyModelViewMvvM<int> Form_TabIndexSelected { get; set; } = new PropertyModelViewMvvM<int>();
        public PropertyModelViewMvvM<string> AppTitle { get; set; } = new PropertyModelViewMvvM<string>();

        /// <summary>
        /// Bound to enabling the form's actions. Worker start sets it false; worker end and worker
        /// failure set it true again.
        /// </summary>
        bool _formActionsEnabled = true;
        public bool FormActionsEnabled
        {
            get => _formActionsEnabled;
            set
            {
                _formActionsEnabled = value;
                this.OnPropertyChanged("FormActionsEnabled");
            }
        }



        #endregion

        /// <summary>
        /// Shared default weak-reference messenger. Every send and registration in this class goes
        /// through it, except one send in Helper_ChooseCertificate that names
        /// WeakReferenceMessenger.Default directly.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;
        /// <summary>
        /// Single worker reused for every run. Its events are subscribed once in Init_FilesWorker,
        /// and IsRunning blocks a second start while a run is in progress.
        /// </summary>
        private SignFilesWorker _pdfSignWorker = new SignFilesWorker(false);
        /// <summary>
        /// Old-API/new-API certificate pair used for signing. It stays null until a stored
        /// fingerprint loads at startup or the user picks a certificate.
        /// </summary>
        private SignFilesWorker_Certificate _selectedCertificate;
        private ILicenceManager _licManager;
        private FileSignProgress_ViewModel _fileSignProgressVM;
        /// <summary>
        /// Token of the progress view model. Start, progress, end and failure notifications are all
        /// sent with it, so only that view model reacts to them.
        /// </summary>
        private Guid _ProcessSignFiles_MessagTokenId;
        /// <summary>
        /// Generation counter for certificate-type detection. Each run takes the next value, and a
        /// result is applied only if no newer run has started since.
        /// </summary>
        private int CertTypeAsyncId;

        private CustomCertInfo _CertificateDetail_InfoText = new CustomCertInfo();



        public CustomCertInfo CertificateDetail_InfoText
        {
            get { return _CertificateDetail_InfoText; }
            set
            {
                _CertificateDetail_InfoText = value;
                this.OnPropertyChanged("CertificateDetail_InfoText");
            }
        }


        private LicenceInfoData _LicenceInfo = new LicenceInfoData();
        public LicenceInfoData LicenceInfo
        {
            get => _LicenceInfo;
            set
            {
                _LicenceInfo = value;
                this.OnPropertyChanged("LicenceInfo");
            }
        }

        /// <summary>
        /// Changes made directly to _headerLinesInfo are not seen by bindings until
        /// Helper_Refresh_HeaderLinesInfo raises this property's change notification.
        /// </summary>
        public HeaderLinesInfo HeaderLinesInfoObject
        {
            get => _headerLinesInfo;
            set
            {
                _headerLinesInfo = value;
                this.OnPropertyChanged("HeaderLinesInfoObject");
            }
        }

        /// <summary>
        /// Set only in Action_WindowLoaded. It is true when the hide-tabs feature is absent and the
        /// licence type is DebugAll.
        /// </summary>
        public PropertyModelView<bool> Show_Tabs { get; set; } = new PropertyModelView<bool>();
        private HeaderLinesInfo _headerLinesInfo = new HeaderLinesInfo();



        private SignatureValidation_ViewModel _signatureValidation = new SignatureValidation_ViewModel();
        public SignatureValidation_ViewModel SignatureValidation
        {
            get => _signatureValidation;
            set
            {
                _signatureValidation = value;
                this.OnPropertyChanged("SignatureValidation");
            }
        }

        /// <summary>
        /// Payload for files dropped on the window. It is not signed directly;
        /// NotificationMessageReceived routes it by the active tab.
        /// </summary>
        public class Message_DragAndDrop_Files
        {
            public string[] Files;
        }

        /// <summary>
        /// Payload that starts signing. The file-open command and the drag-and-drop router both
        /// send it to this instance's token.
        /// </summary>
        public class Message_StartSignFiles
        {
            public string[] Files;
        }

        /// <summary>
        /// The token is assigned before the messenger registrations, so the Filter calls already
        /// compare against this instance's id. The progress view model gets a separate token, with
        /// ParentTokenId pointing back here, and that token is kept in
        /// _ProcessSignFiles_MessagTokenId for the worker event handlers.
        /// </summary>
        public MainViewModel()
        {
            MessageTokenId = Guid.NewGuid();
            CommandsInit();
            Register_MessageNotifications();
            _licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();
            WindowBasicSettings.ShowMinimize = true;
            Set_UrlHelp("https://www.signing-vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-zakladni-obrazovka/");

            FileSignProgress_ViewModel progressVM = new FileSignProgress_ViewModel();
            progressVM.MessageTokenId = Guid.NewGuid();
            progressVM.Register_MessageNotifications();
            progressVM.ParentTokenId = MessageTokenId;
            FormFileSignProgressVM = progressVM;
            _ProcessSignFiles_MessagTokenId = progressVM.MessageTokenId;

            EventHeaderButtonClick += MainViewModel_EventHeaderButtonClick;
        }

        /// <summary>
        /// Switching to Validation is refused, with an info dialog, when the licence type is
        /// PdfSignerPlus or the trial has expired. In that case Set_WH_Tab puts the header back on
        /// Signing so the header and the tab index stay in step.
        /// </summary>
        private void MainViewModel_EventHeaderButtonClick(object sender, ButtonsHeaderEventArgs e)
        {
            if (e.ButtonType == ButtonsHeaderEventArgs.eButtonType.Signing)
            {
                Helper_SwitchTab(eTabType.Signing);
            }
            else if (e.ButtonType == ButtonsHeaderEventArgs.eButtonType.Validation)
            {
                var licInf = _licManager.Get_ValidityInfo();
                if (licInf.LicenceType == eLicenceType.PdfSignerPlus || (licInf.IsTrial && licInf.Get_IsTrialExpired()))
                {
                    GlobalDialogs.Show_InfoDialog("Funkce  \"Ověření\" je dostupná pouze v Pro verzi");
                    Set_WH_Tab(ButtonsHeaderEventArgs.eButtonType.Signing);
                    return;
                }
                Helper_SwitchTab(eTabType.Validation);
            }
        }

        #region Commands

        public ICommand WindowLogoRenberaClick { get; private set; }
        public ICommand ChooseCertificateCommand { get; private set; }
        public ICommand CurrentProfileWindowCommand { get; private set; }
        public ICommand ChooseProfileWindowCommand { get; private set; }
        public ICommand ListProfileWindowCommand { get; private set; }
        public ICommand BuyLicenceCommand { get; private set; }
        public ICommand ToolsCommand { get; private set; }
        public ICommand SettingsCommand { get; private set; }
        public ICommand ArchivationCommand { get; private set; }
        public ICommand TSPSettingsDialogCommand { get; private set; }
        public ICommand OpenFolderLogCommand { get; private set; }
        public ICommand OnLoadCommand { get; private set; }
        public ICommand CheckNewVersion { get; private set; }
        public ICommand ChooseFileForSign { get; private set; }

        /// <summary>
        /// Commands are built once in the constructor. SharedCommandsInit is called last to add the
        /// commands defined on the base class.
        /// </summary>
        private void CommandsInit()
        {
            WindowLogoRenberaClick = new RelayCommand(Command_WindowLogoRenberaClick);

            ChooseCertificateCommand = new RelayCommand(ChooseCertificateFunction);
            CurrentProfileWindowCommand = new RelayCommand(Command_ShowCurrentProfileDialog);
            ListProfileWindowCommand = new RelayCommand(Command_ShowListProfilesDialog);
            BuyLicenceCommand = new RelayCommand(Command_BuyLicence);
            ToolsCommand = new RelayCommand(Command_ToolsDialog);
            ArchivationCommand = new RelayCommand(Command_ArchivationDialog);
            OnLoadCommand = new RelayCommand<Window>(Command_OnLoad);
            SettingsCommand = new RelayCommand(Command_SettingsDialog);
            CheckNewVersion = new RelayCommand(Command_CheckNewVersion);
            ChooseFileForSign = new RelayCommand(Command_ChooseFileForSign);
            SharedCommandsInit();
        }

        private void Command_WindowLogoRenberaClick()
        {
            OpenUrl.Open("https://www.signing-vendor.example/");
        }

        /// <summary>
        /// Allows a single file, starting in the user's documents folder. The choice is sent as a
        /// Message_StartSignFiles to this instance, so it goes through the same licence and
        /// certificate checks as drag-and-drop.
        /// </summary>
        private void Command_ChooseFileForSign()
        {

            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            op.AddExtension = true;
            op.Multiselect = false;
            op.Filter = "All files(*.*)|*.*";
            op.DefaultExt = "*.*";

            if (op.ShowDialog() == true)
            {
                Message_StartSignFiles msg = new Message_StartSignFiles()
                {
                    Files = new string[] { op.FileName }
                };

                _messenger.Send(new TokenMessage<Message_StartSignFiles>(this.MessageTokenId,msg));
            }
        }

        /// <summary>
        /// The three callbacks handle a newer version (receiving its value), an up-to-date version,
        /// and a failed check. Each one opens the same dialog with a different text.
        /// </summary>
        private void Command_CheckNewVersion()
        {

            VersionChecker.Current.CheckNewVersion(

                (x) =>
                {
                    DialogCheckVersion($"Je k dispozici nová verze {x.ToString()}");
                }, () =>
                {
                    DialogCheckVersion($"Vaše verze je aktuální");
                }, () =>
                {
                    DialogCheckVersion($"Nasala chyba během kontroly nové verze");
                });

        }

        /// <summary>
        /// Dispatcher.Invoke moves the dialog onto the UI thread, so the version checker may call
        /// back from any thread. The call blocks the caller until the modal dialog closes.
        /// </summary>
        private void DialogCheckVersion(string text)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                VersionIsActual_ViewModel vm = new VersionIsActual_ViewModel();
                VersionIsActual dlg = new VersionIsActual(vm);
                vm.Public_SetText(text);
                WindowHelpers.SetOwners(dlg, vm, this.OwnerWindow);
                dlg.ShowDialog();
            });
        }


        #region Events

        /// <summary>
        /// Order matters. Settings, worker, certificate and licence are initialised before the
        /// splash screen hides and the window is activated. The change log is shown from a
        /// background task after a two-second pause, posted back to the UI thread, so it opens over
        /// a window that is already visible.
        /// </summary>
        private void Command_OnLoad(Window w)
        {
            Action_WindowLoaded();
            RENBERA.PDFSignerPlus.Classes.SplashScreen.Hide();
            w.Activate();
            CheckIntegrityApp();
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(2000);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    CheckShowChangeLog();
                });
            });
        }

        #endregion

        /// <summary>
        /// A non-empty list of missing files is logged and reported in a warning box. The box uses
        /// MessageBoxOptions.DefaultDesktopOnly and is posted to the UI thread. Startup goes on
        /// either way.
        /// </summary>
        private void CheckIntegrityApp()
        {
            // check missing files
            AppIntegrityValidator integrity = new AppIntegrityValidator();
            var missing = integrity.CheckMissingFiles();
            if (missing.Count > 0)
            {
                string missingStr = string.Join(",", missing);
                AppGlobal log = new AppGlobal("MainView");
                log.LogError($"Instalation corruption. These files missing: \"{missingStr}\"", null);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    MessageBox.Show("Některé části aplikace nebyly správně aktualizovány/nainstalovány. Pro správnou funkcionalitu program odinstalujte a opět nainstalujte.", "Varování",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly);
                });
            }
        }



        /// <summary>
        /// Compares only Major and Minor. Stored 3.4 and current 3.5 give majorDif 0 and minorDif
        /// 1, so the log is shown. Stored 3.5 and current 4.0 give majorDif 1, so it is shown.
        /// Stored 4.0 and current 3.9 give majorDif -1, so it is not. Patch-level changes never
        /// show it.
        /// </summary>
        private void CheckShowChangeLog()
        {
            var verVO = GlobalSettings.Current.Get_VersionApp();
            RENBERA.PDFSignerPlus.Classes.VersionNumber curVer = VersionManager.Current.AppVersion;
            int majorDif = curVer.Major - verVO.Major;
            int minorDif = curVer.Minor - verVO.Minor;
            bool showChangeLog = majorDif > 0 || (majorDif == 0 && minorDif > 0);
            if (showChangeLog)
            {
                ShowChangeLog();
                // The current version is written and saved only after the dialog closes, so the
                // change log appears once per new major or minor version.
                GlobalSettings.Current.Update_VersionApp(new VersionAppVO() { Major = curVer.Major, Minor = curVer.Minor });
                GlobalSettings.Current.SaveSettings();
            }
        }

        private void ShowChangeLog()
        {
            var vm = new ChangeLogWindow_ViewModel();
            ChangeLogWindow dlg = new ChangeLogWindow(vm);
            WindowHelpers.SetOwners(dlg, vm, this.OwnerWindow);
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            dlg.ShowDialog();
        }


        /// <summary>
        /// The selection dialog opens no tool itself. It raises the merge or split event, and the
        /// handlers below open the chosen tool window on top of it.
        /// </summary>
        private void Command_ToolsDialog()
        {
            var toolsSelect_viewModel = new ChooseToolDialog_ViewModel();
            ChooseToolDialog toolsSelectWindow = new ChooseToolDialog(toolsSelect_viewModel);
            toolsSelect_viewModel.EventSelectedMerge += WindowToolSelect_viewModel_EventSelectedMerge;
            toolsSelect_viewModel.EventSelectedSplit += WindowToolSelect_viewModel_EventSelectedSplit;
            WindowHelpers.SetOwners(toolsSelectWindow, toolsSelect_viewModel, this.OwnerWindow);
            toolsSelectWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            toolsSelectWindow.ShowDialog();
        }

        /// <summary>
        /// The settings view model receives this window's token, so messages it sends back, such as
        /// a trial-info update, can reach this instance.
        /// </summary>
        private void Command_SettingsDialog()
        {
            var viewModel = new SettingsWindow_ViewModel();
            SettingsWindow window = new SettingsWindow(viewModel);
            viewModel.PublicAPI_MainWindowId = MessageTokenId;
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }
        private void Command_ArchivationDialog()
        {
            var viewModel = new ArchivationLTWindow_ViewModel();
            ArchivationLTWindow wnd = new ArchivationLTWindow(viewModel);
            WindowHelpers.SetOwners(wnd, viewModel, this.OwnerWindow);
            wnd.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            wnd.ShowDialog();

        }

        private void WindowToolSelect_viewModel_EventSelectedSplit(object sender, EventArgs e)
        {
            var toolSplitViewModel = new ToolSplitWindow_ViewModel();
            ToolSplitWindow toolSplitWindow = new ToolSplitWindow(toolSplitViewModel);
            toolSplitWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowHelpers.SetOwners(toolSplitWindow, toolSplitViewModel, this.OwnerWindow);
            toolSplitWindow.ShowDialog();
        }

        private void WindowToolSelect_viewModel_EventSelectedMerge(object sender, EventArgs e)
        {
            var toolMergeViewModel = new ToolMergeWindow_ViewModel();
            ToolMergeWindow toolMergeWindow = new ToolMergeWindow(toolMergeViewModel);
            toolMergeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WindowHelpers.SetOwners(toolMergeWindow, toolMergeViewModel, this.OwnerWindow);
            toolMergeWindow.ShowDialog();

        }

        /// <summary>
        /// Picks the typed edit dialog from the active profile's type. Nothing happens when there
        /// is no active profile. Types not listed here open no dialog.
        /// </summary>
        void Command_ShowCurrentProfileDialog()
        {
            var profile = ProfileSettings.Current.GetActiveProfile();
            if (profile == null) return;

            bool allowSaveProfile = CanEnableSave(profile);

            if (profile.Type == ProfileWrapper.ProfileType.PAdES)
            {
                ShowEditProfileDialog_PAdES(profile.GetData<ProfilePAdESVO>(), allowSaveProfile);
            }
            else if (profile.Type == ProfileWrapper.ProfileType.CAdES)
            {
                ShowEditProfileDialog_CAdES(profile.GetData<ProfileCAdESVO>(), allowSaveProfile);
            }
            else if (profile.Type == ProfileWrapper.ProfileType.ASIC)
            {
                ShowEditProfileDialog_ASIC(profile.GetData<ProfileASICVO>(), allowSaveProfile);
            }
            else if (profile.Type == ProfileWrapper.ProfileType.XAdES)
            {
                ShowEditProfileDialog_XAdES(profile.GetData<ProfileXAdESVO>(), allowSaveProfile);
            }
            else if (profile.Type == ProfileWrapper.ProfileType.ABOK)
            {
                ShowEditProfileDialog_ABOK(profile.GetData<ProfileABOKVO>(), allowSaveProfile);
            }
            else if (profile.Type == ProfileWrapper.ProfileType.ZPMZ)
            {
                ShowEditProfileDialog_ZPMZ(profile.GetData<ProfileZPMZVO>(), allowSaveProfile);
            }
        }

        /// <summary>
        /// Returns false only when IsProfileFromProVersion flags the profile's type and the licence
        /// is PdfSignerPlus or an expired trial. In every other case saving stays enabled.
        /// </summary>
        private bool CanEnableSave(ProfileWrapper profilew)
        {
            var licInf = _licManager.Get_ValidityInfo();
            var proLic = licInf.LicenceType == eLicenceType.PdfSignerPlus || (licInf.IsTrial && licInf.Get_IsTrialExpired());

            bool allowSaveProfile = true;
            if (RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings.ProfileSettingsViewModel.IsProfileFromProVersion(profilew.Type))
            {
                if (proLic) allowSaveProfile = false;
            }
            return allowSaveProfile;
        }

        /// <summary>
        /// The disable-saving flag is set before the window is built and before the profile is
        /// loaded into the view model. The header is refreshed after the modal dialog closes, and
        /// only if the profile was saved.
        /// </summary>
        void ShowEditProfileDialog_PAdES(ProfilePAdESVO profile, bool enableSave)
        {
            var viewModel = new EditPAdESProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditPAdESProfileWindow window = new EditPAdESProfileWindow(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();

            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }
        }

        /// <summary>
        /// Same sequence as the PAdES editor: disable saving if required, load the profile, show
        /// modally, and refresh the header only after a save.
        /// </summary>
        void ShowEditProfileDialog_CAdES(ProfileCAdESVO profile, bool enableSave)
        {
            var viewModel = new EditCAdESProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditCAdESProfile_Window window = new EditCAdESProfile_Window(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();

            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }


        }

        /// <summary>
        /// Same sequence as the PAdES editor, for the ASiC profile data.
        /// </summary>
        void ShowEditProfileDialog_ASIC(ProfileASICVO profile, bool enableSave)
        {
            var viewModel = new EditASICProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditASICProfile_Window window = new EditASICProfile_Window(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();
            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }
        }

        /// <summary>
        /// Same sequence as the PAdES editor, for the XAdES profile data.
        /// </summary>
        void ShowEditProfileDialog_XAdES(ProfileXAdESVO profile, bool enableSave)
        {
            var viewModel = new EditXAdESProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditXAdESProfile_Window window = new EditXAdESProfile_Window(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();
            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }
        }

        /// <summary>
        /// Same sequence as the PAdES editor, for the ABOK profile data.
        /// </summary>
        void ShowEditProfileDialog_ABOK(ProfileABOKVO profile, bool enableSave)
        {
            var viewModel = new EditABOKProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditABOKProfile_Window window = new EditABOKProfile_Window(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();
            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }
        }

        /// <summary>
        /// Same sequence as the PAdES editor, for the ZPMZ profile data.
        /// </summary>
        void ShowEditProfileDialog_ZPMZ(ProfileZPMZVO profile, bool enableSave)
        {
            var viewModel = new EditZPMZProfileWindow_ViewModel();
            viewModel.PublicAPI_Set_DisableSaving(!enableSave);
            EditZPMZProfile_Window window = new EditZPMZProfile_Window(viewModel);
            WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            viewModel.Set_FromProfile(profile);
            window.ShowDialog();
            if (viewModel.ProfileWasSaved)
            {
                Helper_UpdateInfoAboutSelectedCert();
            }
        }


        /// <summary>
        /// The header is refreshed after every close, whatever the outcome, because the active
        /// profile may have changed in the list dialog.
        /// </summary>
        void Command_ShowListProfilesDialog()
        {
            var vm = new ProfileSettingsViewModel();
            var window = new ProfileSettingsWindow(vm);
            WindowHelpers.SetOwners(window, vm, this.OwnerWindow);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            window.ShowDialog();
            Helper_UpdateInfoAboutSelectedCert();
        }

        void Command_BuyLicence()
        {
            OpenUrl.Open("https://www.licence-shop.example/prodlouzeni-licence");
        }

        #endregion

        /// <summary>
        /// Subscribes the handlers to the shared worker. It must run only once: a second call would
        /// attach each handler again, and every event would then be handled twice.
        /// </summary>
        public void Init_FilesWorker()
        {
            PDFSignWorker_UpdateSettings();
            _pdfSignWorker.EventEnd += _pdfSignWorker_EventEnd;
            _pdfSignWorker.EventProgress += _pdfSignWorker_EventProgress;
            _pdfSignWorker.EventStart += _pdfSignWorker_EventStart;

            _pdfSignWorker.EventRunException += _pdfSignWorker_EventRunException;
        }

        /// <summary>
        /// Copies the current active profile into the worker. It is called before each run, so
        /// profile edits made since the last run take effect.
        /// </summary>
        private void PDFSignWorker_UpdateSettings()
        {
            _pdfSignWorker.SignProfile = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.GetActiveProfile();
        }

        /// <summary>
        /// Runs when the worker starts. It locks the form's actions and sends the progress view
        /// model a visibility message.
        /// </summary>
        private void _pdfSignWorker_EventStart(object sender, EventArgs e)
        {
            FormActionsEnabled = false;
            _messenger.Send(new NotificationMessage<Visibility>(_ProcessSignFiles_MessagTokenId, Visibility.Visible, FileSignProgress_ViewModel.CONST_MessageAction_SetVisibility));
        }

        /// <summary>
        /// Forwards e.Progress unchanged to the progress view model with the Set action.
        /// </summary>
        private void _pdfSignWorker_EventProgress(object sender, SignProgressEventArgs e)
        {
            _messenger.Send(new NotificationMessage<int>(_ProcessSignFiles_MessagTokenId, e.Progress, FileSignProgress_ViewModel.CONST_MessageAction_Set));
        }

        /// <summary>
        /// Normal completion: re-enables the form, hides the progress display and opens the result
        /// dialog built from the worker's protocol.
        /// </summary>
        private void _pdfSignWorker_EventEnd(object sender, EventArgs e)
        {
            FormActionsEnabled = true;
            _messenger.Send(new NotificationMessage<Visibility>(_ProcessSignFiles_MessagTokenId, Visibility.Collapsed, FileSignProgress_ViewModel.CONST_MessageAction_SetVisibility));
            ShowSignProtokol();
        }

        /// <summary>
        /// Failure path. It re-enables the form and hides progress but shows no result dialog.
        /// SecureBlackbox errors are first turned into a message-bearing exception from their error
        /// code, so the log gets readable text.
        /// </summary>
        private void _pdfSignWorker_EventRunException(object sender, RENBERA.PDFSignerPlus.Classes.SignFiles.ExceptionEventArgs ex)
        {
            FormActionsEnabled = true;

            var innerEx = ex.Ex;
            if (innerEx is ESecureBlackboxError sbex)
            {
                innerEx = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode(sbex, true);
            }

            LogGlobal.Get().LogError("Error in file signing core.", innerEx);

            GlobalDialogs.Show_InfoDialog("Nastala fatální chyba během podepisování");
            _messenger.Send(new NotificationMessage<Visibility>(_ProcessSignFiles_MessagTokenId, Visibility.Collapsed, FileSignProgress_ViewModel.CONST_MessageAction_SetVisibility));
        }

        /// <summary>
        /// Built on the UI thread from _pdfSignWorker.FileProtokol. An entry counts as a success
        /// only when its state is Successs; every other state appears as a failure.
        /// </summary>
        private void ShowSignProtokol()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    var res = (from x in _pdfSignWorker.FileProtokol
                               select new SignResultItem_Model()
                               {
                                   File = x.File,
                                   Message = x.Message,
                                   Exception = x.Exception,
                                   Success = x.State == FileProtokol.eState.Successs
                               }).ToArray();

                    SignResultViewModel vm = new SignResultViewModel();
                    vm.SetResult(res);
                    SignResultWindow dlg = new SignResultWindow(vm);
                    WindowHelpers.SetOwners(dlg, vm, this.OwnerWindow);
                    dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    dlg.ShowDialog();
                });
        }

        #region Message

        /// <summary>
        /// Four registrations, one per message type, each routed through RegisterHelper.Filter with
        /// this instance's MessageTokenId. That is why every send to this instance carries
        /// MessageTokenId.
        /// </summary>
        private void Register_MessageNotifications()
        {
            _messenger.Register<MainViewModel, TokenMessage<Message_DragAndDrop_Files>>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, this.NotificationMessageReceived));
            _messenger.Register<MainViewModel, TokenMessage<Message_StartSignFiles>>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, this.NotificationMessageReceived));
            _messenger.Register<MainViewModel, NotificationMessage>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, this.NotificationMessageReceived));
            _messenger.Register<MainViewModel, NotificationMessage<(OldAPI_Certificate oldCert, NewAPI_Certificate newCrt)>>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, this.NotificationMessageReceived));
        }

        /// <summary>
        /// Signing tab: the files are re-sent as Message_StartSignFiles to this instance.
        /// Validation tab: they are forwarded to the validation view model's message type, which is
        /// built without a token. Any other tab value drops them.
        /// </summary>
        private void NotificationMessageReceived(MainViewModel vm, TokenMessage<Message_DragAndDrop_Files> msg)
        {
            var tab = Helper_ActiveTab();
            if (tab == eTabType.Signing)
            {
                var forward = new Message_StartSignFiles() { Files = msg.Content.Files };
                _messenger.Send(new TokenMessage<Message_StartSignFiles>(MessageTokenId,forward));
            }
            else if (tab == eTabType.Validation)
            {
                var forward = new SignatureValidation_ViewModel.Message_DragAndDrop_Files() { Files = msg.Content.Files };
                _messenger.Send(new TokenMessage<SignatureValidation_ViewModel.Message_DragAndDrop_Files>(forward));
            }
        }

        /// <summary>
        /// A request that arrives while the worker is running is ignored without a message. Both
        /// the licence's signing permission and profile compatibility must pass. Only then is a
        /// certificate made sure of; the progress view model is initialised with the file count;
        /// and the profile is reloaded just before Run.
        /// </summary>
        private void NotificationMessageReceived(MainViewModel vm, TokenMessage<Message_StartSignFiles> msg)
        {
            var files = msg.Content.Files;
            if (!_pdfSignWorker.IsRunning)
            {
                var licValInfo = _licManager.Get_ValidityInfo();
                RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileWrapper.ProfileType profileType = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings.Current.GetActiveProfile().Type;
                
                bool compatible = Helper_IsLicenceTypeCompatibleWithSelectedProfile(licValInfo.LicenceType, profileType);

                if (licValInfo.Get_AllowSignning() && compatible)
                {

                    // With no certificate yet, this opens the selection dialog. A confirmed pick
                    // is sent as a SelectedCert message, and the messenger delivers it
                    // synchronously to the handler below, which sets _selectedCertificate before
                    // Run reads it.
                    if(CheckAndSelectCertificate())
                    {
                        _messenger.Send(new NotificationMessage<int>(_ProcessSignFiles_MessagTokenId, files.Length, FileSignProgress_ViewModel.CONST_MessageAction_Init));
                        // Reset settings in worker
                        PDFSignWorker_UpdateSettings();
                        _pdfSignWorker.Run(files, _selectedCertificate);
                    }

                    
                }
                else
                {
                    GlobalDialogs.Show_InfoDialog("Stav vaší licence neumožňuje podepisování souborů.");
                }
            }
        }

        /// <summary>
        /// Handles the two plain notifications. Other notification strings are ignored.
        /// </summary>
        private void NotificationMessageReceived(MainViewModel vm, NotificationMessage msg)
        {
            if (msg.Notification == CONST_MessageAction_CancelSigningFiles)
            {
                vm._pdfSignWorker.Cancel();
            }
            else if (msg.Notification == CONST_MessageAction_UpdateTrialInfo)
            {
                vm.Helper_UpdateLicenceText();
            }
        }

        /// <summary>
        /// A certificate that is already selected is used as is. The dialog opens only when none is
        /// selected, and its result decides whether signing goes on.
        /// </summary>
        private bool CheckAndSelectCertificate()
        {
            return _selectedCertificate != null ? true : Helper_ChooseCertificate();
        }

        /// <summary>
        /// Applies a new selection. It builds the worker certificate from both API objects, stores
        /// and saves the old-API certificate's SHA-256 fingerprint, starts type detection and
        /// redraws the header. Saving before the redraw matters because the header looks up the
        /// certificate note by the stored fingerprint.
        /// </summary>
        private void NotificationMessageReceived(MainViewModel vm, NotificationMessage<(OldAPI_Certificate oldCert, NewAPI_Certificate newCrt)> msg)
        {
            var content = msg.Content;
            if (msg.Notification == CONST_MessageAction_SelectedCert)
            {
                vm._selectedCertificate = new SignFilesWorker_Certificate(content.oldCert, content.newCrt);
                ProfileSettings.Current.SelectedCertSHA256Fingerprint = CertHelper.GetSHA256Fingerprint(content.oldCert.Cert);
                ProfileSettings.Current.SaveSettings();
                RunCertTypeDetection(_selectedCertificate.NapiCert);
                vm.Helper_UpdateInfoAboutSelectedCert();
            }
        }
        #endregion

        /// <summary>
        /// Tabs are shown only when the hide-tabs feature is absent and the licence type is
        /// DebugAll. Both sides are evaluated because of the non-short-circuit &amp;.
        /// </summary>
        private void Action_WindowLoaded()
        {
            var settingFeature = SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>();
            Show_Tabs.Value = !settingFeature.HasFeature(eFeatureType.MainWindow_HideTabs) & _licManager.Get_ValidityInfo().LicenceType == eLicenceType.DebugAll;

            Helper_UpdateAppTitle();
            Init_FilesWorker();

            // Load last used certificate
            string fingerprint = ProfileSettings.Current.SelectedCertSHA256Fingerprint;

            // The last certificate is restored only when a fingerprint is stored and both stores
            // return something other than their Null value. Otherwise the header shows that no
            // certificate is selected.
            if (!String.IsNullOrEmpty(fingerprint))
            {

                var loadRes = Helper_Get_LoadCert_sha256(fingerprint);
                if(loadRes.oldCert != OldAPI_Certificate.Null && loadRes.newCert != NewAPI_Certificate.Null)
                {
                    _selectedCertificate = new SignFilesWorker_Certificate(loadRes.oldCert,loadRes.newCert);
                    RunCertTypeDetection(_selectedCertificate.NapiCert);
                }
               
            }
            Helper_UpdateInfoAboutSelectedCert();
            // The trial expiry is set from the install date before LoadLicence.
            // Helper_UpdateLicenceText then rebuilds the licence texts and the title, which
            // replaces the title set above before the licence was loaded.
            Helper_InitLicence();
            Helper_UpdateLicenceText();
            Helper_CheckNewerVersion();

        }

        private void Helper_Test()
        {
            SignResultWindow dlg = new SignResultWindow();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            List<SignResultItem_Model> items = new List<SignResultItem_Model>();
            items.Add(new SignResultItem_Model() { Exception = null, File = "Ahoj.exe\nTest.exe\nsample.example", Message = "jsem nejaka zprava", Success = false });
            SignResultViewModel vm = new SignResultViewModel();
            vm.SetResult(items);
            dlg.DataContext = vm;
            dlg.ShowDialog();
        }

        /// <summary>
        /// At startup only a newer version produces a dialog. The up-to-date and error callbacks
        /// are passed as null, so a failed or current check stays silent.
        /// </summary>
        private void Helper_CheckNewerVersion()
        {
            VersionChecker.Current.CheckNewVersion((x) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var vm = new NewVersionDialog_ViewModel();
                    NewVersionDialog dlg = new NewVersionDialog(vm);
                    WindowHelpers.SetOwners(dlg, vm, this.OwnerWindow);
                    vm.Set(x);
                    dlg.ShowDialog();
                });
            }, null, null);
        }

        /// <summary>
        /// Rebuilds every header line on the UI thread. Clear empties the certificate and profile
        /// lines but not CertType, which RunCertTypeDetection manages. One change notification is
        /// raised at the end for the whole object.
        /// </summary>
        private void Helper_UpdateInfoAboutSelectedCert()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_selectedCertificate == null)
                {
                    _headerLinesInfo.Clear();

                    this._headerLinesInfo.Cert_Line2 = "Certifikát nevybrán";
                }
                else
                {
                    _headerLinesInfo.Clear();
                    var cert = _selectedCertificate.Cert.Cert;

                    this._headerLinesInfo.Cert_Line = $"{cert.SubjectName.CommonName} ";

                    this._headerLinesInfo.Cert_Line2 = $" - {cert.IssuerName.CommonName}";
                    // The validity window is checked in UTC, but the days are counted in local
                    // time and truncated by the cast. A certificate that expires in 10.7 days
                    // shows 10.
                    if (cert.ValidFrom < DateTime.UtcNow && cert.ValidTo > DateTime.UtcNow)
                    {
                        var daysDif = (int)(cert.ValidTo.ToLocalTime() - DateTime.Now).TotalDays;
                        this._headerLinesInfo.Cert_Line3 = $"Platný do {cert.ValidTo.ToLocalTime().ToString("dd.MM.yyyy HH:mm")} ({daysDif} dní)";
                    }
                    else
                    {
                        this._headerLinesInfo.Cert_Line3 = $"Platnost certifikátu vypršela {cert.ValidTo.ToLocalTime().ToString("dd.MM.yyyy HH:mm")},";
                    }
                    var profileSettings = ProfileSettings.Current;
                    if (profileSettings != null)
                    {
                        // The note is looked up by the fingerprint stored in profile settings,
                        // which the load and selection paths keep equal to the selected
                        // certificate.
                        CertAdditionalData cAddVal = profileSettings.CertAdditionalData_Manipulator.Get(profileSettings.SelectedCertSHA256Fingerprint);
                        if (cAddVal != null)
                        {
                            this._headerLinesInfo.Cert_Line4 = cAddVal.Note;
                        }
                    }


                }


                // The profile lines are filled whether or not a certificate is selected. A type
                // with no branch here shows the unknown-type text.
                if (ProfileSettings.Current != null)
                {
                    var profile = ProfileSettings.Current.GetActiveProfile();
                    if (profile != null)
                    {
                        if (profile.Type == ProfileWrapper.ProfileType.PAdES)
                        {
                            Helper_UpdateInfoAbout_Profile_PAdES(profile.GetData<ProfilePAdESVO>());
                        }
                        else if (profile.Type == ProfileWrapper.ProfileType.CAdES)
                        {
                            Helper_UpdateInfoAbout_Profile_CAdES(profile.GetData<ProfileCAdESVO>());
                        }
                        else if (profile.Type == ProfileWrapper.ProfileType.ASIC)
                        {
                            Helper_UpdateInfoAbout_Profile_ASIC(profile.GetData<ProfileASICVO>());

                        }
                        else if (profile.Type == ProfileWrapper.ProfileType.XAdES)
                        {
                            Helper_UpdateInfoAbout_Profile_XAdES(profile.GetData<ProfileXAdESVO>());
                        }
                        else if (profile.Type == ProfileWrapper.ProfileType.ZPMZ)
                        {
                            Helper_UpdateInfoAbout_Profile_ZPMZ(profile.GetData<ProfileZPMZVO>());
                        }
                        else if (profile.Type == ProfileWrapper.ProfileType.ABOK)
                        {
                            Helper_UpdateInfoAbout_Profile_ABOK(profile.GetData<ProfileABOKVO>());
                        }
                        else
                        {
                            Helper_UpdateInfoAbout_Profile_Unknown();
                        }
                    }
                }
                Helper_Refresh_HeaderLinesInfo();

            });
        }
        #region Profiles



        /// <summary>
        /// PAdES is the only type whose second line also reports whether the signature is visible,
        /// next to the timestamp setting.
        /// </summary>
        private void Helper_UpdateInfoAbout_Profile_PAdES(ProfilePAdESVO profile)
        {
            string langType = ProfileHelper.GetProfileTypeName(profile);
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"{langType} - {profile.Name}";

            var signSettings = profile.SignSettings;
            var includeTSPstr = signSettings.TSP_Settings.IncludeTSP ? "s časovým razítkem" : "bez časového razítka";
            var visibilitystr = signSettings.SignLook.Visibility ? "Viditelný podpis" : "Neviditelný podpis";
            this._headerLinesInfo.Profile_Line2 = $"{visibilitystr}, {includeTSPstr}";
        }

        private void Helper_UpdateInfoAbout_Profile_CAdES(ProfileCAdESVO profile)
        {
            string langType = ProfileHelper.GetProfileTypeName(profile);
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"{langType} - {profile.Name}";

            var includeTSPstr = profile.SignSettings.TSP_Settings.IncludeTSP ? "s časovým razítkem" : "bez časového razítka";
            this._headerLinesInfo.Profile_Line2 = $" {includeTSPstr}";
        }

        /// <summary>
        /// Uses a fixed XAdES label in place of ProfileHelper.GetProfileTypeName.
        /// </summary>
        private void Helper_UpdateInfoAbout_Profile_XAdES(ProfileXAdESVO profile)
        {
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"XAdES - {profile.Name}";

            var includeTSPstr = profile.SignSettings.TSP_Settings.IncludeTSP ? "s časovým razítkem" : "bez časového razítka";
            this._headerLinesInfo.Profile_Line2 = $" {includeTSPstr}";
        }

        private void Helper_UpdateInfoAbout_Profile_ASIC(ProfileASICVO profile)
        {
            string langType = ProfileHelper.GetProfileTypeName(profile);
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"{langType} - {profile.Name}";

            var includeTSPstr = profile.SignSettings.TSP_Settings.IncludeTSP ? "s časovým razítkem" : "bez časového razítka";
            this._headerLinesInfo.Profile_Line2 = $" {includeTSPstr}";
        }

        /// <summary>
        /// ABOK and ZPMZ profiles have no details for the second line, so it is set empty to
        /// overwrite any earlier text.
        /// </summary>
        private void Helper_UpdateInfoAbout_Profile_ABOK(ProfileABOKVO profile)
        {
            string langType = ProfileHelper.GetProfileTypeName(profile);
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"{langType} - {profile.Name}";

            this._headerLinesInfo.Profile_Line2 = $"";
        }

        private void Helper_UpdateInfoAbout_Profile_ZPMZ(ProfileZPMZVO profile)
        {
            string langType = ProfileHelper.GetProfileTypeName(profile);
            this._headerLinesInfo.Profile_Line = "PROFIL: " + $"{langType} - {profile.Name}";

            this._headerLinesInfo.Profile_Line2 = $"";
        }

        private void Helper_UpdateInfoAbout_Profile_Unknown()
        {
            _headerLinesInfo.Profile_Line = "PROFIL: Unknown type";
            this._headerLinesInfo.Profile_Line2 = string.Empty;
        }

        /// <summary>
        /// CertType is cleared first, so a null certificate leaves it empty. Otherwise a
        /// placeholder is shown while detection runs on a worker thread using the global proxy. An
        /// exception kept inside the detector is logged, and CertTypeStr is still applied.
        /// </summary>
        private void RunCertTypeDetection(NewAPI_Certificate cert)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this._headerLinesInfo.CertType = "";
            });

            if (cert == null) return;

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this._headerLinesInfo.CertType = "[Určování typu]";
            });
            // Example: detection 1 starts, then a new selection starts detection 2. When detection
            // 1 finishes, its id 1 no longer equals 2, so its result is dropped and only detection
            // 2 updates the header.
            CertTypeAsyncId += 1;
            int tmpCertTypeAsyncId = CertTypeAsyncId;
            Task.Run(() =>
            {
                CertTypeDetector ctd = new CertTypeDetector(RENBERA.PDFSignerPlus.Classes.GlobalSettings.GlobalSettings.Current.Get_Proxy());
                ctd.Detect(cert);
                if (ctd.HasException)
                {
                    AppGlobal log = new AppGlobal("MainView");
                    log.LogError("CertTypeDetector fail.", ctd.Exception);
                }
                if (tmpCertTypeAsyncId == CertTypeAsyncId)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this._headerLinesInfo.CertType = ctd.CertTypeStr;
                        Helper_Refresh_HeaderLinesInfo();
                    });

                }

            }).ContinueWith(x =>
            {
                AppGlobal log = new AppGlobal("MainView");
                log.LogError("CertTypeDetector fail.", x.Exception);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    this._headerLinesInfo.CertType = "[Detekce selhala]";
                    Helper_Refresh_HeaderLinesInfo();
                });
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        private void ChooseCertificateFunction()
        {
            Helper_ChooseCertificate();
        }

        /// <summary>
        /// Returns the dialog's confirmation. The selection takes effect through the SelectedCert
        /// message, so it goes through the same handler as every other selection.
        /// </summary>
        private bool Helper_ChooseCertificate()
        {
            var vm = new SelectCertWindowViewModel();

            SelectCertWindow wnd = new SelectCertWindow(vm);
            wnd.Title = "Výběr certifikátů";
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            WindowHelpers.SetOwners(wnd, vm, this.OwnerWindow);
            vm.CertSHA256Fingerprint_startSelect = this.SelectedCertFingerprint;
            bool res = wnd.ShowDialog() ?? false;

            if (res)
            {
                string selectedFingerprint = vm.GetSelectedCerFingerprint();
                var loadedCerts = Helper_Get_LoadCert_sha256(selectedFingerprint);
                var cert = loadedCerts.oldCert;
                var napiCert = loadedCerts.newCert;

                WeakReferenceMessenger.Default.Send(new NotificationMessage<(OldAPI_Certificate oldCert, NewAPI_Certificate newCrt)>(this.MessageTokenId, (cert, napiCert), CONST_MessageAction_SelectedCert));
            }

            return res;
        }

        /// <summary>
        /// Must run before any Get_ValidityInfo result is used for the trial. It gives the manager
        /// the install date from the registry configuration and then loads the licence.
        /// </summary>
        void Helper_InitLicence()
        {
            var winRegConfig = WinRegisterManager.Current.Get_Configuration();
            _licManager.Set_DateTrialExpire(winRegConfig.InstallDateUTC);
            _licManager.LoadLicence();

        }

        /// <summary>
        /// Mutates LicenceInfo on the UI thread and then raises its change notification. An active
        /// trial counts whole calendar days: an expiry three days ahead at 08:00, checked at 23:00
        /// today, shows 3. A valid compatible licence only hides the trial text and leaves
        /// LicenceInfoText unchanged.
        /// </summary>
        void Helper_UpdateLicenceText()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                var licInfo = _licManager.Get_ValidityInfo();
                if (licInfo.IsTrial)
                {
                    if (licInfo.Get_IsTrialExpired())
                    {
                        LicenceInfo.ShowTrialText = true;
                        LicenceInfo.TrialText = $"Trial vypršel {licInfo.TrialDateExpire.ToString("dd.MM.yyyy HH:mm")}";
                    }
                    else
                    {
                        LicenceInfo.ShowTrialText = true;
                        int daysLeft = (int)(licInfo.TrialDateExpire.Date - DateTime.Now.Date).TotalDays;
                        LicenceInfo.TrialText = $"Trial vyprší za ({daysLeft}) dnů";
                    }
                }
                else if (licInfo.IsCompatibleWithApp)
                {
                    if (licInfo.IsValid)
                    {
                        LicenceInfo.ShowTrialText = false;
                    }
                    else
                    {
                        LicenceInfo.ShowTrialText = false;
                        LicenceInfo.LicenceInfoText = $"Licence vypršela \n {licInfo.LicenceDateExpire?.ToString("dd.MM.yyyy HH:mm")}";
                    }
                }
                else
                {
                    LicenceInfo.ShowTrialText = false;
                    LicenceInfo.LicenceInfoText = $"Licence není kompatibilní s aplikací";
                }
                Helper_UpdateAppTitle();
                this.OnPropertyChanged("LicenceInfo");
            });
        }

        /// <summary>
        /// PdfSignerPlus allows only PAdES. PDFSignerPlusPro allows the six listed types. DebugAll
        /// and Unknown allow any type. Every other combination returns false, which blocks signing
        /// in NotificationMessageReceived.
        /// </summary>
        private bool Helper_IsLicenceTypeCompatibleWithSelectedProfile(eLicenceType licType, ProfileWrapper.ProfileType profileType)
        {
            if (licType == eLicenceType.PdfSignerPlus)
            {
                // Za tohoto nelicenču pouze profil PAdES
                if (profileType == ProfileWrapper.ProfileType.PAdES) return true;
            }
            else if (licType == eLicenceType.PDFSignerPlusPro)
            {
                if (profileType == ProfileWrapper.ProfileType.PAdES) return true;
                else if (profileType == ProfileWrapper.ProfileType.ASIC) return true;
                else if (profileType == ProfileWrapper.ProfileType.CAdES) return true;
                else if (profileType == ProfileWrapper.ProfileType.XAdES) return true;
                else if (profileType == ProfileWrapper.ProfileType.ABOK) return true;
                else if (profileType == ProfileWrapper.ProfileType.ZPMZ) return true;

            }
            else if (licType == eLicenceType.DebugAll || licType == eLicenceType.Unknown)
            {
                // Any profiles allowed
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the same fingerprint in the old-API and new-API certificate stores. Either
        /// result may be its type's Null value, which callers compare against.
        /// </summary>
        private (OldAPI_Certificate oldCert, NewAPI_Certificate newCert) Helper_Get_LoadCert_sha256(string fingerprint)
        {
            OldAPI_Certificate cert = CertificateStorageReader.GetCert_BySHA256(fingerprint);
            NewAPI_Certificate napiCert = CertificateStorageReader_NewAPI.GetCert_BySHA256(fingerprint);

            return (cert, napiCert);
        }

        /// <summary>
        /// Adds a suffix only when the manager is the fake implementation. For example, a fake
        /// trial gives the constant title followed by " - Fake Licence Trial", and a fake non-trial
        /// adds the licence type's text instead.
        /// </summary>
        private void Helper_UpdateAppTitle()
        {
            var licInfo = _licManager.Get_ValidityInfo();
            string trial = "";
            string fake = "";
            if (_licManager is LicenceManagerFake)
            {
                fake = " - Fake Licence";
                if (licInfo.IsTrial)
                    fake += " Trial";
                else
                    fake = fake + " " + RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Globals.Other.LicenceTypeText(licInfo.LicenceType);
            }
            this.AppTitle.Value = CONST_APPTittle + trial + fake;
        }

        private eTabType Helper_ActiveTab()
        {
            return (eTabType)Form_TabIndexSelected.Value;
        }

        private void Helper_SwitchTab(eTabType etab)
        {
            Form_TabIndexSelected.Value = (int)etab;
        }

        private void Helper_Refresh_HeaderLinesInfo()
        {
            this.OnPropertyChanged("HeaderLinesInfoObject");
        }

        /// <summary>
        /// Values match Form_TabIndexSelected indexes. None is -1, which no tab index produces.
        /// </summary>
        private enum eTabType
        {
            None = -1,
            Signing = 0,
            Validation = 1,
            Archivation = 2
        }

        /// <summary>
        /// Bound directly by the view without its own change notification. Helper_UpdateLicenceText
        /// raises the notification on the parent after mutating it.
        /// </summary>
        public class LicenceInfoData
        {
            public bool ShowTrialText { get; set; }
            public string TrialText { get; set; }
            public string LicenceInfoText { get; set; }
            /// <summary>
            /// Derived as the inverse of ShowTrialText, so it cannot be set separately.
            /// </summary>
            public bool ShowNotTrial { get => !ShowTrialText; }
        }

        /// <summary>
        /// Text lines of the window header. They are mutated in place and announced through
        /// HeaderLinesInfoObject.
        /// </summary>
        public class HeaderLinesInfo
        {
            public string Cert_Line { get; set; }
            public string Cert_Line2 { get; set; }
            public string Cert_Line3 { get; set; }
            public string Cert_Line4 { get; set; }

            public string Profile_Line2 { get; set; }
            public string Profile_Line { get; set; }
            public string CertType { get; set; }

            /// <summary>
            /// Leaves CertType alone, so a detection result that is running or already applied
            /// survives a header rebuild.
            /// </summary>
            public void Clear()
            {
                Cert_Line = string.Empty;
                Cert_Line2 = string.Empty;
                Cert_Line3 = string.Empty;
                Cert_Line4 = string.Empty;

                Profile_Line = string.Empty;
                Profile_Line2 = string.Empty;
            }
        }

    }
}
