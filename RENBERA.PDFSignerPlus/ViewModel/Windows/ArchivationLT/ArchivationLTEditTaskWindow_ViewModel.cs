/*
 * View model for the window that edits one long-term archivation task. The task holds a title, an
 * active flag, and input, output and error folders. It can also sign documents before archivation,
 * using a profile and a certificate from either a PFX file or the certificate store. It also picks
 * a TSP and says whether to apply a document timestamp. The constructor builds every property
 * object and fills the profile and TSP combo lists; LoadTask then fills the form for a stored task
 * id. Reading and writing the task itself is left to ArchivationLTEditTaskWindowBO, which receives
 * this view model. The folder, file and certificate commands only write the user's choice into the
 * matching form property.
 */
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.Views;
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT
{
    class ArchivationLTEditTaskWindow_ViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Static, so every instance of this window shares it: each folder picker opens at the last
        /// folder chosen in any of them. It is null until the first folder is picked.
        /// </summary>
        private static string _lastSelectedFolder = null;

        /// <summary>
        /// Set to true only after ArchivationLTEditTaskWindowBO.Save returns without an exception.
        /// It is public so the code that opened the window can check it after the window closes.
        /// </summary>
        public bool ATaskWasSaved = false;
        /// <summary>
        /// Set by LoadTask and passed on to ArchivationLTEditTaskWindowBO.Save, so the save goes to
        /// the task that was loaded.
        /// </summary>
        private long aTaskId;

        public PropertyModelView<string> FormModel_Title { get; set; }
        public PropertyModelView<bool> FormModel_IsActive { get; set; }
        public PropertyModelView<string> FormModel_InputFolder { get; set; }
        public PropertyModelView<string> FormModel_OutputFolder { get; set; }
        public PropertyModelView<string> FormModel_ErrorFolder { get; set; }

        public PropertyModelView<bool> ReadonlyMode { get; set; } = new PropertyModelView<bool>();
        /// <summary>
        /// Groups the sign-before-archivation settings: the on switch, the PAdES profile combo, and
        /// the two ways of choosing a certificate.
        /// </summary>
        internal class SignBeforeArchivation : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
        {
            public PropertyModelView<bool> Enable { get; set; }

            public System.Collections.ObjectModel.ObservableCollection<WPFHelpers.DataSources.WpfComboSourceItem<Guid>> Profile_SourceData {  get; set; }
            public PropertyModelView<WPFHelpers.DataSources.WpfComboSourceItem<Guid>> Profile_SelectedItem { get; set; }

            public PropertyModelView<string> CertPath { get; set; }
            /// <summary>
            /// Created with an empty SecureString, so the password value is never null at start.
            /// HasCertPASSSet is a separate flag and is not derived from it here.
            /// </summary>
            public PropertyModelView<SecureString> CertPASS { get; set; }
            public PropertyModelView<bool> HasCertPASSSet { get; set; } = new PropertyModelView<bool>();

            public PropertyModelView<string> Store_CertName { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<string> Store_FingerPrint_SHA256 { get; set; }

            /// <summary>
            /// These two flags choose the certificate source. The store source is identified by
            /// Store_FingerPrint_SHA256 and Store_CertName; the file source uses CertPath and
            /// CertPASS.
            /// </summary>
            public PropertyModelView<bool> SignBeforeArchivation_UseFromCertStore { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> SignBeforeArchivation_UseCertPath { get; set; } = new PropertyModelView<bool>();

            public SignBeforeArchivation()
            {
                Enable = new PropertyModelView<bool>();
                Profile_SelectedItem = new PropertyModelView<WPFHelpers.DataSources.WpfComboSourceItem<Guid>>();
                CertPath = new PropertyModelView<string>();
                CertPASS = new PropertyModelView<SecureString>() { Value = new SecureString() };
                Profile_SourceData = new System.Collections.ObjectModel.ObservableCollection<WPFHelpers.DataSources.WpfComboSourceItem<Guid>>();
                Store_FingerPrint_SHA256 = new PropertyModelView<string>();
            }
        }
        public SignBeforeArchivation FormModel_SignBeforeArchivation { get; set; }

        public PropertyModelView<Guid?> FormModel_TSPId { get; set; } = new PropertyModelView<Guid?>();
        /// <summary>
        /// Items in both combo lists use the profile's or TSP's Guid as Key. The detail commands
        /// read that Key to look up the record.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<WPFHelpers.DataSources.WpfComboSourceItem<Guid>> FormModel_TSP_SourceData { get; set; } = new System.Collections.ObjectModel.ObservableCollection<WPFHelpers.DataSources.WpfComboSourceItem<Guid>>();
        public PropertyModelView<WPFHelpers.DataSources.WpfComboSourceItem<Guid>> FormModel_TSP_SelectedItem { get; set; } = new PropertyModelView<WPFHelpers.DataSources.WpfComboSourceItem<Guid>>();

        public PropertyModelView<bool> FormModel_DocumentTimestamp_Enable { get; set; }  // zda se má aplikovat časové razítko dokumentu 
        /// <summary>
        /// Opposite of FormModel_DocumentTimestamp_Enable; neither value is set anywhere in this
        /// class.
        /// </summary>
        public PropertyModelView<bool> FormModel_DocumentTimestamp_Disable { get; set; } = new PropertyModelView<bool>();

        public ICommand Command_SelectInputFolder { get; private set; }
        public ICommand Command_SelectDestFolder { get; private set; }
        public ICommand Command_SelectErrorFolder { get; private set; }
        public ICommand Command_SelectFilePfx { get; private set; }
        public ICommand Command_SelectCertFromStore { get; private set; }

        public ICommand Command_Save { get; private set; }

        public ICommand Command_ProfileDetail { get; private set; }
        public ICommand Command_TSPDetail { get; private set; }

        /// <summary>
        /// InitProperties runs after InitCommands and builds every property object, including
        /// FormModel_SignBeforeArchivation. Only then is this view model handed to the combo
        /// loaders.
        /// </summary>
        public ArchivationLTEditTaskWindow_ViewModel()
        {
            SharedCommandsInit();

            WindowBasicSettings.ShowMaximizeRestore = true;
            WindowBasicSettings.ShowMinimize = true;

            InitCommands();
            InitProperties();
        }

        /// <summary>
        /// Call after construction; it records the id for later saving and has
        /// ArchivationLTEditTaskWindowBO fill the form from that task.
        /// </summary>
        public void LoadTask(long taskId)
        {
            this.aTaskId = taskId;
            ArchivationLTEditTaskWindowBO.Load(this, taskId);
        }

        private void InitProperties()
        {
            FormModel_InputFolder = new PropertyModelView<string>();
            FormModel_IsActive = new PropertyModelView<bool>();
            FormModel_OutputFolder = new PropertyModelView<string>();
            FormModel_ErrorFolder = new PropertyModelView<string>();
            FormModel_Title = new PropertyModelView<string>();

            FormModel_SignBeforeArchivation = new SignBeforeArchivation();

            this.FormModel_DocumentTimestamp_Enable = new PropertyModelView<bool>();

            ArchivationLTEditTaskWindowBO.LoadProfilesCombo(this);
            ArchivationLTEditTaskWindowBO.LoadTSPsCombo(this);
        }

        private void InitCommands()
        {
            Command_SelectInputFolder = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SelectInputFolder_Action);
            Command_SelectDestFolder = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SelectOutputFolder_Action);
            Command_SelectErrorFolder = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SelectErrorFolder_Action);
            Command_SelectFilePfx = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SelectFilePfx_Action);
            Command_Save = new CommunityToolkit.Mvvm.Input.RelayCommand<System.Windows.Window>(Command_Save_Action);
            Command_ProfileDetail = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_ProfileDetail_Action);
            Command_SelectCertFromStore = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SelectCertFromStore_Action);
            Command_TSPDetail = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_TSPDetail_Action);
        }

        /// <summary>
        /// The three folder commands work the same way: the dialog starts at the shared last
        /// folder, and both the form field and the shared folder change only when the user clicks
        /// OK.
        /// </summary>
        private void Command_SelectInputFolder_Action()
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = _lastSelectedFolder;

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FormModel_InputFolder.Value = folderBrowserDialog.SelectedPath;
                    _lastSelectedFolder = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void Command_SelectOutputFolder_Action()
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialogOutPath = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialogOutPath.SelectedPath = _lastSelectedFolder;

                if (folderBrowserDialogOutPath.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FormModel_OutputFolder.Value = folderBrowserDialogOutPath.SelectedPath;
                    _lastSelectedFolder = folderBrowserDialogOutPath.SelectedPath;
                }
            }
        }

        private void Command_SelectErrorFolder_Action()
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog.SelectedPath = _lastSelectedFolder;

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FormModel_ErrorFolder.Value = folderBrowserDialog.SelectedPath;
                    _lastSelectedFolder = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Opens in the user's Personal folder and shows only .pfx files. Only CertPath is set; the
        /// password properties are left unchanged.
        /// </summary>
        private void Command_SelectFilePfx_Action()
        {
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                Filter = "pfx files(*.pfx)|*.pfx;",
                DefaultExt = "*.pfx"
            })
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FormModel_SignBeforeArchivation.CertPath.Value = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Opens the certificate picker as a modal dialog owned by this window. Only if it returns
        /// true is the chosen certificate's SHA-256 fingerprint stored.
        /// ArchivationLTEditTaskWindowBO is then asked to set the certificate name for that
        /// fingerprint.
        /// </summary>
        private void Command_SelectCertFromStore_Action()
        {
            var model = new SelectCertWindowViewModel();

            var window = new SelectCertWindow(model);
            window.Title = "Vyberte certifiktát";
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            WindowHelpers.SetOwners(window, model, this.OwnerWindow);

            bool? result = window.ShowDialog();

            if (result.GetValueOrDefault())
            {
                FormModel_SignBeforeArchivation.Store_FingerPrint_SHA256.Value = model.GetSelectedCerFingerprint();
                ArchivationLTEditTaskWindowBO.SetCertName(this, FormModel_SignBeforeArchivation.Store_FingerPrint_SHA256.Value);
            }
        }

        /// <summary>
        /// Receives the window as the command parameter and closes it only when a window was passed
        /// and ATaskWasSaved is true. If Save throws, the catching call stops before the flag is
        /// set.
        /// </summary>
        private void Command_Save_Action(System.Windows.Window window)
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                ArchivationLTEditTaskWindowBO.Save(this, aTaskId);

                ATaskWasSaved = true;
            }, true, "Nasala chyba během ukládání");

            if (window != null && ATaskWasSaved)
                window.Close();
        }

        /// <summary>
        /// Opens the selected PAdES profile in its edit dialog and does nothing if no profile is
        /// selected. The dialog is filled through Set_FromProfile before ShowDialog, which blocks
        /// until it closes. Its result is not read back into this form.
        /// </summary>
        private void Command_ProfileDetail_Action()
        {
            var selectedItem = FormModel_SignBeforeArchivation.Profile_SelectedItem.Value;

            if (selectedItem == null) return;

            var profileId = selectedItem.Key;

            var profile = Classes.Settings.ProfileSettings.ProfileSettings.Current.PAdESManipulator.Get(profileId);


            ViewModel.Windows.Settings.ProfileSettings.EditPAdESProfileWindow_ViewModel model =
                new Windows.Settings.ProfileSettings.EditPAdESProfileWindow_ViewModel();
            Views.Windows.Settings.ProfileSettings.EditPAdESProfileWindow window =
                new Views.Windows.Settings.ProfileSettings.EditPAdESProfileWindow(model);

            WindowHelpers.SetOwners(window, model, this.OwnerWindow);

            model.Set_FromProfile(profile);

            window.ShowDialog();
        }

        /// <summary>
        /// Same flow as the profile detail: the selected TSP is found by its Guid key and shown in
        /// a modal edit dialog owned by this window.
        /// </summary>
        private void Command_TSPDetail_Action()
        {
            var selectedItem = FormModel_TSP_SelectedItem.Value;

            if (selectedItem == null) return;

            var tspId = selectedItem.Key;

            var tspDetail = Classes.Settings.TSPSettings.TSPSettings.Current.GetTSP(tspId);

            ViewModel.Windows.Settings.TSPSettings.EditTSPWindowViewModel model =
                new Windows.Settings.TSPSettings.EditTSPWindowViewModel();
            Views.Windows.Settings.TSPSettings.EditTSPWindow window =
                new Views.Windows.Settings.TSPSettings.EditTSPWindow(model);

            WindowHelpers.SetOwners(window, model, this.OwnerWindow);
            model.Set_From(tspDetail);

            window.ShowDialog();
        }
    }
}
