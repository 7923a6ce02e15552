/*
 * Backs the time-stamp server (TSP) settings form: bindable properties hold the URL, credentials,
 * certificate choice, OID policy and hash algorithm, and raise change notifications so dependent
 * enable flags refresh. The constructor fills the two combo lists before anything else, because
 * Set_FromProfile later finds the selected items in them by key. Set_FromProfile copies a
 * TSPDataVO into the form and Set_ToProfile writes it back. Enum values are translated through a
 * static map and two switch helpers. Validate checks only the OID policy. Commands open a file
 * dialog, a certificate picker or a remaining-count query.
 */
namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditTSP
{
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Text;
using System.Windows;
using System.Windows.Input;
using RENBERA.Signing.Tools;

    internal class TSPSettings_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// Credential choice shown in the form, converted one-to-one to and from
        /// TSPDataVO.eTSPLoginType by the two Helper_Map methods at the end of the class.
        /// </summary>
        public enum TSPCredentialType
        { 
            None,
            LoginPass,
            Certificate
        }

        /// <summary>
        /// Form-side hash algorithm list; each member is paired with the same-named
        /// TSPDataVO.eHashAlgorithm member in HashAlgorithmMap.
        /// </summary>
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        /// <summary>
        /// Shared by all instances and filled once in the static constructor; Set_FromProfile reads
        /// it with MapByKey and Set_ToProfile with MapByValue.
        /// </summary>
        static TypeMapper<TSPDataVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap;

        static TSPSettings_ViewModel()
        {
            HashAlgorithmMap = new TypeMapper<TSPDataVO.eHashAlgorithm, eHashAlgorithm>();

            Init_HashAlgorithm();
        }

        /// <summary>
        /// Registers the four pairs with the profile-side value as key and the form-side value as
        /// value.
        /// </summary>
        private static void Init_HashAlgorithm()
        {
            HashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA1,
                                      TSPSettings_ViewModel.eHashAlgorithm.SHA1);

            HashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA256,
                                      TSPSettings_ViewModel.eHashAlgorithm.SHA256);

            HashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA384,
                                      TSPSettings_ViewModel.eHashAlgorithm.SHA384);

            HashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA512,
                                      TSPSettings_ViewModel.eHashAlgorithm.SHA512);
        }

        #region Form - Generic

        /// <summary>
        /// Switch - Enable TSP
        /// </summary>
        private bool _formTSPIsEnabled;
        public bool FormTSPIsEnabled
        {
            get => _formTSPIsEnabled;
            // Also notifies both Enable properties, because they are computed from this field and
            // the view would otherwise keep the old enable state.
            set
            {
                _formTSPIsEnabled = value;
                this.OnPropertyChanged(nameof(FormTSPIsEnabled));
                this.OnPropertyChanged(nameof(EnableCredentialLoginPass));
                this.OnPropertyChanged(nameof(EnableCredentialCertificate));
            }
        }

        /// <summary>
        /// TSP server URL
        /// </summary>
        private string _formUrl;
        public string FormUrl
        {
            get => _formUrl;
            set
            {
                _formUrl = value;
                this.OnPropertyChanged(nameof(FormUrl));
            }
        }

        /// <summary>
        /// Filled once by InitCredentialSelect; Set_FromProfile uses First on it, so every
        /// TSPCredentialType value needs an item here or that call throws.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<TSPCredentialType>> FormCredentialType_SourceData { get; set; }

        /// <summary>
        /// Starts as a new item so the field is not null before InitCredentialSelect assigns the
        /// first list entry.
        /// </summary>
        private WpfComboSourceItem<TSPCredentialType> _formCredentialType_SelectedItem = new ();
        public WpfComboSourceItem<TSPCredentialType> FormCredentialType_SelectedItem
        {
            get => _formCredentialType_SelectedItem;
            // Raises the two Enable notifications as well, since switching the credential type
            // changes which credential fields are active.
            set
            {
                _formCredentialType_SelectedItem = value;
                this.OnPropertyChanged(nameof(FormCredentialType_SelectedItem));

                this.OnPropertyChanged(nameof(EnableCredentialLoginPass));
                this.OnPropertyChanged(nameof(EnableCredentialCertificate));
            }
        }

        
        /// <summary>
        /// TSP server login
        /// </summary>
        private string _formLogin;
        public string FormLogin
        {
            get => _formLogin;
            set
            {
                _formLogin = value;
                this.OnPropertyChanged(nameof(FormLogin));
            }
        }

        /// <summary>
        /// True only when the TSP switch is on and LoginPass is selected; for example, switch on
        /// with Certificate selected gives false here and true on the next line.
        /// </summary>
        public bool EnableCredentialLoginPass => this._formCredentialType_SelectedItem.Key == TSPCredentialType.LoginPass && _formTSPIsEnabled;
        public bool EnableCredentialCertificate => this._formCredentialType_SelectedItem.Key == TSPCredentialType.Certificate && _formTSPIsEnabled;

        /// <summary>
        /// TSP server password
        /// </summary>
        private string _formPass;
        public string FormPass
        {
            get => _formPass;
            set
            {
                _formPass = value;
                this.OnPropertyChanged(nameof(FormPass));
            }
        }

        /// <summary>
        /// Switch - Use certificate from path
        /// </summary>
        private bool _formCertChoosePath;
        public bool FormCertChoosePath
        {
            get => _formCertChoosePath;
            // Keeps the two certificate-source flags as opposites: the other flag's backing field
            // is written directly, not through its setter, so the setters do not call each other,
            // and both notifications are raised by hand.
            set
            {
                _formCertChoosePath = value;
                _formCertChooseFromStore = false == value;

                this.OnPropertyChanged(nameof(FormCertChoosePath));
                this.OnPropertyChanged(nameof(FormCertChooseFromStore));
            }
        }

        /// <summary>
        /// Switch - Use certificate from store
        /// </summary>
        private bool _formCertChooseFromStore;
        public bool FormCertChooseFromStore
        {
            get => _formCertChooseFromStore;
            // Mirror of FormCertChoosePath: setting true here makes FormCertChoosePath false, and
            // setting false makes it true.
            set
            {
                _formCertChooseFromStore = value;
                _formCertChoosePath = false == value;

                this.OnPropertyChanged(nameof(FormCertChoosePath));
                this.OnPropertyChanged(nameof(FormCertChooseFromStore));
            }
        }

        /// <summary>
        ///  Cert - Fingerprint from store
        /// </summary>
        private string _formCertFromStore_SHA256_Fingerprint;
        public string FormCertFromStore_SHA256_Fingerprint
        {
            get => _formCertFromStore_SHA256_Fingerprint;
            set
            {
                _formCertFromStore_SHA256_Fingerprint = value;
                this.OnPropertyChanged(nameof(FormCertFromStore_SHA256_Fingerprint));
            }
        }

        /// <summary>
        /// Cert - path
        /// </summary>
        private string _formCertPath;
        public string FormCertPath
        {
            get => _formCertPath;
            set
            {
                _formCertPath = value;
                this.OnPropertyChanged(nameof(FormCertPath));
            }
        }

        /// <summary>
        /// Cert - Password
        /// </summary>
        private string _formCertPass;
        public string FormCertPass
        {
            get => _formCertPass;
            set
            {
                _formCertPass = value;
                this.OnPropertyChanged(nameof(FormCertPass));
            }
        }

        /// <summary>
        /// OID Policy
        /// </summary>
        private string _formOIDPolicy;
        public string FormOIDPolicy
        {
            get => _formOIDPolicy;
            set
            {
                // Trims surrounding spaces, so " 1.2.3 " is stored as "1.2.3" and a spaces-only
                // entry becomes empty; null stays null through the ?. operator.
                _formOIDPolicy = value?.Trim();
                this.OnPropertyChanged(nameof(FormOIDPolicy));
            }
        }

        #endregion

        #region Form - Hash Algoritm

        /// <summary>
        /// Same lookup rule as the credential list: Set_FromProfile calls First on this list with
        /// the mapped algorithm, so each eHashAlgorithm member must have an item.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }

        private WpfComboSourceItem<eHashAlgorithm> _formeHashAlgorithm_SelectedItem = new ();
        public WpfComboSourceItem<eHashAlgorithm> FormeHashAlgorithm_SelectedItem
        {
            get => _formeHashAlgorithm_SelectedItem;
            set
            {
                _formeHashAlgorithm_SelectedItem = value;
                this.OnPropertyChanged(nameof(FormeHashAlgorithm_SelectedItem));
            }
        }

        #endregion
        public ICommand Command_LoadCertPath { get; private set; }
        public ICommand Command_LoadCertFromStore { get; private set; }
        public ICommand Command_CheckPostSignumTsp { get; private set; }

        /// <summary>
        /// The lists must be built here before Set_FromProfile is called, and they also set the
        /// defaults None and SHA1.
        /// </summary>
        public TSPSettings_ViewModel() 
        {
            
            InitCredentialSelect();
          

            InitHashAlgorithmSelect();

            InitCommands();
        }

        private void InitCommands()
        {
            Command_LoadCertPath = new RelayCommand(Command_LoadCertPath_Action);
            Command_LoadCertFromStore = new RelayCommand(Command_LoadCertFromStore_Action);
            Command_CheckPostSignumTsp = new RelayCommand(Command_CheckPostSignumTsp_Action);
        }

        /// <summary>
        /// Returns without doing anything unless the TSP switch is on and Login/Password is
        /// selected.
        /// </summary>
        private void Command_CheckPostSignumTsp_Action()
        {
            // Test možný pouze v případě PostSignum a použití login/pass
            if (EnableCredentialLoginPass == false)
            {
                return;
            }
            var reader = new PostSignumTSPUsageCountReader();
            var result =  reader.CheckCount(this.FormLogin, this.FormPass);

            // A thrown error is logged and reported, and the method returns without looking at
            // Success.
            if (result.Exception != null)
            {
                LogGlobal.Get().LogError(result.Exception);
                MessageBox.Show("Při volání došlo k chybě.", "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // On success Response is shown as the remaining count; otherwise only the HTTP status
            // code is shown.
            if (result.Success == true)
            {
                MessageBox.Show($"Počet zbývajících časových razítek:\n{result.Response}", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show($"Dotaz na službu skončil s chybou:\n" + $"HttpStatus:{result.StatusCode}\n", "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Command_LoadCertPath_Action()
        {
            // Opens in the user's documents folder, with .pfx, .p12 and all-files filters.
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                Filter = @"*.pfx|*.pfx|(*.p12)|*.p12|všechny soubory|*.*",
                DefaultExt = @"*.*",
            };

            // Cancelling the dialog leaves FormCertPath as it was.
            if (openFileDialog.ShowDialog() == true)
            {
                FormCertPath = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Shows a modal certificate picker and stores the chosen certificate's SHA-256
        /// fingerprint, not the certificate itself.
        /// </summary>
        private void Command_LoadCertFromStore_Action()
        {
            var viewModel = new SelectCertWindowViewModel();
            var selectCertWindow = new SelectCertWindow(viewModel)
            {
                Title = "Vyberte certifikát",
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            WindowHelpers.SetOwners(selectCertWindow, viewModel, OwnerWindow);

            selectCertWindow.Owner = this.OwnerWindow;

            // The fingerprint is taken only when the dialog returns true, so closing it keeps the
            // previous value.
            if (selectCertWindow.ShowDialog() == true)
            {
                FormCertFromStore_SHA256_Fingerprint = viewModel.GetSelectedCerFingerprint();
            }
        }

        /// <summary>
        /// Items follow the enum order, and the first item (None) becomes the default; the
        /// assignment goes through the property so the Enable notifications fire.
        /// </summary>
        private void InitCredentialSelect()
        {
            this.FormCredentialType_SourceData = new ();

            this.FormCredentialType_SourceData.Add(new WpfComboSourceItem<TSPCredentialType>(TSPCredentialType.None, "Žádné"));
            this.FormCredentialType_SourceData.Add(new WpfComboSourceItem<TSPCredentialType>(TSPCredentialType.LoginPass, "Login/Heslo"));
            this.FormCredentialType_SourceData.Add(new WpfComboSourceItem<TSPCredentialType>(TSPCredentialType.Certificate, "Certifikát"));
          
            this.FormCredentialType_SelectedItem = FormCredentialType_SourceData[0];
        }

        /// <summary>
        /// Adds one item per algorithm and preselects SHA1 as the first entry.
        /// </summary>
        private void InitHashAlgorithmSelect()
        {
            FormHashAlgorithm_SourceData = new();

            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA1, "SHA1"));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA256, "SHA256"));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA384, "SHA384"));
            this.FormHashAlgorithm_SourceData.Add(new WpfComboSourceItem<eHashAlgorithm>(eHashAlgorithm.SHA512, "SHA512"));

            this.FormeHashAlgorithm_SelectedItem = FormHashAlgorithm_SourceData[0];
        }

        /// <summary>
        /// Only the OID policy is checked. Null or empty passes, because the field is optional, and
        /// so does a value OIDHelper accepts. Any other value shows a dialog with the expected
        /// dotted-number format and returns false.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(this._formOIDPolicy))
            {
                return true;
            }

            if (OIDHelper.IsValidFormat(this._formOIDPolicy) == true)
            {
                return true;
            }

            var sb = new StringBuilder();
            sb.AppendLine("Nesprávný formát OID Policy");
            sb.AppendLine("Podporované možnosti:");
            sb.AppendLine("[číslo].[číslo].[číslo] ... \n");
            sb.AppendLine("příklad:");
            sb.AppendLine("1.3.6.1.4.1.23624.10.1.50.2.0");

            GlobalDialogs.Show_InfoDialog(sb.ToString());

            return false;
        }


        /// <summary>
        /// Copies every stored field into the form through the property setters, so the view is
        /// notified and FormOIDPolicy is trimmed.
        /// </summary>
        public void Set_FromProfile(TSPDataVO data)
        {
            
            this.FormUrl = data.TSP_Url;
            this.FormPass = data.TSP_Pass;
            this.FormLogin = data.TSP_Login;

            this.FormCertPath = data.TSP_CertificatePath;
            this.FormCertPass = data.TSP_CertificatePassword;

            this.FormOIDPolicy = data.TSP_OIDPolicy;
            this.FormCertFromStore_SHA256_Fingerprint = data.TSP_Store_CertFingerPrint_SHA256;

            // The two assignments overwrite each other through the paired setters, so the last one
            // decides. With TSP_CertByPath true the form ends with path chosen and store not
            // chosen, whatever TSP_CertFromStore held.
            this.FormCertChooseFromStore = data.TSP_CertFromStore;
            this.FormCertChoosePath = data.TSP_CertByPath;

            // The stored algorithm is first mapped to the form enum and then matched to its combo
            // item; First throws if no item has that key.
            var hashAlg =  HashAlgorithmMap.MapByKey(data.TSP_HashAlgorithm);
            this.FormeHashAlgorithm_SelectedItem = this.FormHashAlgorithm_SourceData
                                                       .First(x => x.Key == (hashAlg));

            // Unknown login types throw in the helper before the lookup.
            var loginType = Helper_MapTo_CredentialType(data.LoginType);
            this.FormCredentialType_SelectedItem = 
                this.FormCredentialType_SourceData.First(x => x.Key == loginType);
        }

      

        /// <summary>
        /// Writes the form back field by field into the caller's object, converting both enums back
        /// to their profile types.
        /// </summary>
        public void Set_ToProfile(TSPDataVO data)
        {
            data.TSP_Url = this.FormUrl;

            data.TSP_Pass = this.FormPass;
            data.TSP_Login = this.FormLogin;

            data.TSP_CertificatePath = this.FormCertPath;
            data.TSP_CertificatePassword = this.FormCertPass;

            data.TSP_CertByPath = this.FormCertChoosePath;
            data.TSP_CertFromStore = this.FormCertChooseFromStore;
            data.TSP_Store_CertFingerPrint_SHA256 = this.FormCertFromStore_SHA256_Fingerprint;

            // MapByValue is the reverse of the lookup in Set_FromProfile; for example, a selected
            // SHA256 item is stored as TSPDataVO.eHashAlgorithm.SHA256.
            data.TSP_HashAlgorithm = HashAlgorithmMap.MapByValue(this.FormeHashAlgorithm_SelectedItem.Key);
            data.TSP_OIDPolicy = this.FormOIDPolicy;

            data.LoginType = Helper_MapFrom_CredentialType(this.FormCredentialType_SelectedItem.Key);
        }

        /// <summary>
        /// One case per member; any other value, for example an integer cast to the enum type,
        /// throws an Exception naming that value.
        /// </summary>
        private static TSPCredentialType Helper_MapTo_CredentialType(TSPDataVO.eTSPLoginType data1)
        {
            switch (data1)
            {
                case TSPDataVO.eTSPLoginType.None: return TSPCredentialType.None;
                case TSPDataVO.eTSPLoginType.LoginPass: return TSPCredentialType.LoginPass;
                case TSPDataVO.eTSPLoginType.Certificate: return TSPCredentialType.Certificate;
                default: throw new Exception($"Uknown type \"{data1}\"");
            }
        }

        /// <summary>
        /// Reverse of the method above, with the same throw for a value outside the three cases.
        /// </summary>
        private static TSPDataVO.eTSPLoginType Helper_MapFrom_CredentialType(TSPSettings_ViewModel.TSPCredentialType data1)
        {
            switch (data1)
            {
                case TSPCredentialType.None: return TSPDataVO.eTSPLoginType.None;
                case TSPCredentialType.LoginPass: return TSPDataVO.eTSPLoginType.LoginPass;
                case TSPCredentialType.Certificate: return TSPDataVO.eTSPLoginType.Certificate;
                default: throw new Exception($"Uknown type \"{data1}\"");
            }
        }
    }
}
