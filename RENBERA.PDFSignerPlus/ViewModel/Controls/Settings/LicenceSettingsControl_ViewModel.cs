/*
 * Drives the licence page of the settings screen: it shows the state of the current licence, loads
 * a licence file the user picks, and checks for a newer application version. PublicAPI_Init is the
 * entry point. It asks the main window to refresh its trial info, fills LicenceInfoData from the
 * licence manager, and starts the version check. Both licence loading paths finish by re-reading
 * the manager through Helper_ShowLicenceInfo so the displayed text follows the new state. The
 * version check reports back through three callbacks that flip the Show_* flags the view binds to.
 * Only the "newer version" callback fills _currentVersion, which the download command needs.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Globals;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Dialogs;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RENBERA.PDFSignerPlus.ViewModel.New;
using Other = RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Globals.Other;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.Settings
{
    public class LicenceSettingsControl_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// Token sent with every "UpdateTrialInfo" message, so that only the main window registered
        /// under this id reacts. It must be set before PublicAPI_Init or LoadLicence run.
        /// </summary>
        public Guid MainWindowTokenId { get; set; }

        /// <summary>
        /// Resolved from the container in the constructor. Every licence read, load, save and
        /// validate in this class goes through it.
        /// </summary>
        ILicenceManager _licManager = null;
        /// <summary>
        /// Holds the version reported by the last successful check that found a newer release. It
        /// stays null until then, and while it is null the download command does nothing.
        /// </summary>
        VersionInfo _currentVersion = null;

        public ICommand Command_LoadLicence { get; private set; }
        public ICommand Command_FakeSave { get; private set; }
        public ICommand Command_MoveToBuyLicence { get; private set; }
        public ICommand Command_MoveToExtendLicence { get; private set; }
        public ICommand Command_DownloadNewVersion { get; private set; }
        public ICommand Command_CheckNewVersion { get; private set; }

        IMessenger _messenger = WeakReferenceMessenger.Default;

        #region other vars

        /// <summary>
        /// LicenceInfo raises no change events of its own, so Helper_ShowLicenceInfo edits this
        /// instance in place and then raises a change for the whole property.
        /// </summary>
        public PropertyModelView<LicenceInfo> LicenceInfoData { get; set; } = new PropertyModelView<LicenceInfo>();
        public PropertyModelView<string> VersionNumber { get; set; } = new PropertyModelView<string>();
        public PropertyModelView<bool> Show_CheckingVersion { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Show_CheckingVersionFail { get; set; } = new PropertyModelView<bool>();
        public PropertyModelViewMvvM<bool> Show_VersionActual { get; set; } = new PropertyModelViewMvvM<bool>();
        public PropertyModelView<bool> Show_ButtonForUpdate { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Show_BuyLicence { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Show_ExtendLicence { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Form_SaveSuccess { get; set; } = new PropertyModelView<bool>();
        #endregion other vars

        /// <summary>
        /// Commands are created before the licence manager is resolved. The version label is filled
        /// from the running application's version, not from the check result.
        /// </summary>
        public LicenceSettingsControl_ViewModel()
        {
            Init_Commands();
            _licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();
            LicenceInfoData.Value = new LicenceInfo();
            VersionNumber.Value = VersionManager.Current.AppVersion.ToString();
        }
        void Init_Commands()
        {
            Command_LoadLicence = new RelayCommand(LoadLicence);
            Command_DownloadNewVersion = new RelayCommand(Command_DownloadNewVersion_Action);
            Command_MoveToBuyLicence = new RelayCommand(Command_MoveToBuyLicenceCommand_Action);
            Command_MoveToExtendLicence = new RelayCommand(Command_MoveToExtendLicenceCommand_Action);
            Command_CheckNewVersion = new RelayCommand(Command_CheckNewVersion_Action);
            Command_FakeSave = new RelayCommand(Command_FakeSave_Action);
        }

        #region public api
        /// <summary>
        /// The spinner flag is raised here and not inside Helper_CheckNewerVersion, because that
        /// helper only clears the outcome flags and relies on the caller to show progress.
        /// </summary>
        public void PublicAPI_Init()
        {
            Show_CheckingVersion.Value = true;
            // Tells the main window to re-read trial state before this page reads the same licence
            // manager, so both views start from the same data.
            _messenger.Send(new NotificationMessage(MainWindowTokenId, "UpdateTrialInfo"));
            Helper_ShowLicenceInfo();
            Helper_CheckNewerVersion();
        }

        #endregion public api

        #region events

        /// <summary>
        /// Hides the earlier "up to date" result right away so it does not stay visible beside the
        /// spinner while the new check runs.
        /// </summary>
        private void Command_CheckNewVersion_Action()
        {
            Show_CheckingVersion.Value = true;
            Show_VersionActual.Value = false;
            Helper_CheckNewerVersion();
        }
        /// <summary>
        /// Re-reads the licence through the manager's parameterless load and validates it,
        /// refreshes the display, then shows the success flag for two seconds and closes the owning
        /// window.
        /// </summary>
        private void Command_FakeSave_Action()
        {
            // A true result means the action threw; the error dialog has already been shown, so
            // the refresh, the success flag and the window close are all skipped.
            if (MethodCaller.Call_WithCatchExeption(
                    () => { Helper_FakeLoadNewLicence(); },
                    true,
                    "Nasala chyba během ukládání"
                )
            )
            { return; }

            Helper_ShowLicenceInfo();

            Form_SaveSuccess.Value = true;
            // The delay runs on a pool thread so the UI stays responsive. The flag reset and the
            // window close are then sent back to the UI thread. OwnerWindow may be null, in which
            // case only the flag is cleared.
            Task.Run(() =>
            {
                Task.Delay(2000).Wait();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Form_SaveSuccess.Value = false;
                    OwnerWindow?.Close();
                });
            });
        }
        private void Command_DownloadNewVersion_Action()
        {
            // _currentVersion is set only when a newer version was found, so without a successful
            // check this button has no effect.
            if (_currentVersion != null)
            {
                NewVersionDialog_ViewModel viewModel = new NewVersionDialog_ViewModel();
                NewVersionDialog dlg = new NewVersionDialog(viewModel);
                WindowHelpers.SetOwners(dlg, viewModel, OwnerWindow);
                viewModel.Set(_currentVersion);
                dlg.ShowDialog();
            }
        }
        /// <summary>
        /// Lets the user pick a licence file, which is then loaded, saved and validated. The main
        /// window is notified and the page is refreshed.
        /// </summary>
        private void LoadLicence()
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                Filter = "Text files(*.lic)|*.lic|All files(*.*)|*.*",
                DefaultExt = "*.lic"
            };
            bool? result = dialog.ShowDialog();
            // ShowDialog returns null or false when the user cancels, and then nothing is loaded
            // and nothing is notified.
            if (result.HasValue && result.Value)
            {
                string selectedFile = dialog.FileName;
                Helper_LoadNewLicence(selectedFile);
                // Sent even when Helper_LoadNewLicence hit an error. That helper catches the error
                // itself and still validates, so the manager holds whatever state validation left
                // behind.
                _messenger.Send(new NotificationMessage(MainWindowTokenId, "UpdateTrialInfo"));
                Helper_ShowLicenceInfo();
            }
        }
        private void Command_MoveToBuyLicenceCommand_Action() { Helpers.OpenUrl.Open("https://www.vendor.example/koupit"); }
        private void Command_MoveToExtendLicenceCommand_Action() { Helpers.OpenUrl.Open("https://www.vendor.example/prodlouzeni-licence"); }
        #endregion events

        #region helper methods

        /// <summary>
        /// Resets the three outcome flags and then starts the check. Exactly one of the callbacks
        /// below turns the spinner off and raises its own flag: newer version found, already
        /// current, or check failed.
        /// </summary>
        void Helper_CheckNewerVersion()
        {
            Show_ButtonForUpdate.Value = false;
            Show_VersionActual.Value = false;
            Show_CheckingVersionFail.Value = false;
            // The callbacks are wrapped in Dispatcher.Invoke so the flag changes reach the UI
            // thread, because the checker may invoke them from another thread.
            VersionChecker.Current.CheckNewVersion((version) =>
            {
                // Stored outside the dispatcher call; the download command reads it later on the
                // UI thread.
                _currentVersion = version;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Show_CheckingVersion.Value = false;
                    Show_ButtonForUpdate.Value = true;
                });
            }, () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Show_CheckingVersion.Value = false;
                    Show_VersionActual.Value = true;
                });
            }, () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Show_CheckingVersion.Value = false;
                    Show_CheckingVersionFail.Value = true;
                });
            });
        }
        /// <summary>
        /// Load and save sit in one try block, so a file that fails to load is never saved. The
        /// error is logged with the file name and reported in a dialog instead of being rethrown.
        /// </summary>
        private void Helper_LoadNewLicence(string fileName)
        {
            try
            {
                using (new OverrideCursor(Cursors.AppStarting))
                {
                    _licManager.LoadLicence(fileName);
                    _licManager.SaveLicence();
                }
            }
            catch (Exception exc)
            {
                LogGlobal.Get().LogError("Nacteni licence \"" + fileName + "\"", exc);
                GlobalDialogs.Show_InfoDialog("Chyba: Soubor s licencí nelze načíst.");
            }
            // Validation runs after the try block, so it happens both after a successful load and
            // after a failed one.
            using (new OverrideCursor(Cursors.AppStarting)) { _licManager.ValidateLicence(); }
        }
        /// <summary>
        /// Uses the parameterless LoadLicence, so no file is chosen here. Exceptions are not
        /// caught, which lets the wrapper in Command_FakeSave_Action report them.
        /// </summary>
        private void Helper_FakeLoadNewLicence()
        {
            using (new OverrideCursor(Cursors.AppStarting)) { _licManager.LoadLicence(); }
            using (new OverrideCursor(Cursors.AppStarting)) { _licManager.ValidateLicence(); }
        }
        /// <summary>
        /// Chooses the display texts and the buy/extend button flags from the validity info. Trial
        /// mode shows Buy. A compatible full licence shows Extend, whether it is valid or expired.
        /// An incompatible licence shows Buy.
        /// </summary>
        private void Helper_ShowLicenceInfo()
        {
            using (new OverrideCursor(Cursors.AppStarting))
            {
                LicenceValidityInfo validInfo = _licManager.Get_ValidityInfo();
                // Only trial state is set in this branch. The company, type and validity texts
                // keep the values from any earlier full-licence display.
                if (validInfo.IsTrial)
                {
                    LicenceInfoData.Value.IsTrial = true;
                    String trialEndText = String.Empty;
                    if (validInfo.Get_IsTrialExpired())
                    {
                        trialEndText = "Platnost: vypršela";
                    }
                    else
                    {
                        // Both sides are cut to whole dates, so the time of day does not matter.
                        // For example, a trial ending on the 20th viewed on the 15th gives 5 days.
                        int daysRemnaining = (int)(validInfo.TrialDateExpire.Date - DateTime.Now.Date).TotalDays;
                        trialEndText = $"Platnost: zbývá {daysRemnaining} dní";
                    }
                    LicenceInfoData.Value.TrialEndText = trialEndText;
                    Show_BuyLicence.Value = true;
                    Show_ExtendLicence.Value = false;
                }
                else
                {
                    LicenceInfoData.Value.IsTrial = false;
                    // The company text is taken from the certificate subject's common name. This
                    // assumes the manager holds a certificate whenever the licence is not a trial.
                    SBX509.TElX509Certificate cert = _licManager.CurrentLicCert;
                    LicenceInfoData.Value.LicenceForCompanyText = cert.SubjectName.CommonName;
                    if (validInfo.IsCompatibleWithApp)
                    {
                        LicenceInfoData.Value.LicenceType = Other.LicenceTypeText(_licManager.Get_ValidityInfo().LicenceType);
                        if (validInfo.IsValid)
                        {
                            LicenceInfoData.Value.LicenceFirstLineText = "Platná licence";
                            // Counts from the current moment and the cast truncates toward zero.
                            // For example, 2 days 21 hours left shows as 2 days, and under 24
                            // hours shows as 0.
                            int daysRemaining = (int)(_licManager.Cert_ValidTo - DateTime.Now).TotalDays;
                            LicenceInfoData.Value.LicenceValidityText = $"Platnost do: {_licManager.Cert_ValidTo.ToString("dd.MM.yyyy HH:mm")} ({daysRemaining} dní)";
                        }
                        else
                        {
                            LicenceInfoData.Value.LicenceFirstLineText = "Licence vypršela";
                            LicenceInfoData.Value.LicenceValidityText = "Datum: " + _licManager.Cert_ValidTo.ToString("dd.MM.yyyy HH:mm") + " ";
                        }
                        Show_BuyLicence.Value = false;
                        Show_ExtendLicence.Value = true;
                    }
                    else
                    {
                        // In the incompatible case the licence type text is not updated. The Buy
                        // button is offered as it is for a trial.
                        LicenceInfoData.Value.LicenceFirstLineText = "Vaše licence";
                        LicenceInfoData.Value.LicenceValidityText = "Není kompatibilní s aplikací";
                        Show_BuyLicence.Value = true;
                        Show_ExtendLicence.Value = false;
                    }
                }
            }
            // Raised once after all in-place edits, so bindings into LicenceInfoData re-read every
            // text together.
            OnPropertyChanged("LicenceInfoData");
        }

        #endregion helper methods
    }

    /// <summary>
    /// Plain data holder for the licence page. The view model fills it and then signals the change
    /// itself.
    /// </summary>
    public class LicenceInfo
    {
        public bool IsTrial { get; set; }
        /// <summary>
        /// Derived from IsTrial so the view can bind each panel's visibility to a positive flag.
        /// </summary>
        public bool IsNotTrial => !IsTrial;

        public string TrialEndText { get; set; }
        public string LicenceFirstLineText { get; set; }
        public string LicenceValidityText { get; set; }
        public string LicenceForCompanyText { get; set; }

        public string LicenceType { get; set; }
    }
}
