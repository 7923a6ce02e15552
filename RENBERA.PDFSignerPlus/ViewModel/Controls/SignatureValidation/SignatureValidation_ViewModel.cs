/*
 * A view model lets the user check CAdES signature files and hosts a list-based validation tab
 * that receives files dropped onto the window. The constructor builds the child view models, wires
 * the commands, subscribes to drop messages and opens the NewValid tab. The CAdES path runs from
 * the file-picker commands, which fill FormCadesTabData, to Validate_Cades. Validate_Cades turns
 * each signature result into a row model and hands the rows to the CAdES validation control. The
 * selected tab index, read through Helper_ActiveTab, decides which tab handles a drop and is
 * shared by the tab-change command.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using RENBERA.Signing.Tools.CertTypeDetector;
using RENBERA.Signing.Validation.Cades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using RENBERA.Signing.Validation.Cades.VO;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.WPF;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.SignatureValidation
{
    public class SignatureValidation_ViewModel : New.CustomBaseViewModel
    {
        /// <summary>
        /// Message payload that carries the paths of dropped files; NotificationMessageReceived
        /// reads it.
        /// </summary>
        public class Message_DragAndDrop_Files
        {
            public string[] Files;
        }


        private enum ValidationType
        {
            Pades,
            Cades
        };

        /// <summary>
        /// The values match tab indexes in Form_TabIndexSelected, because Helper_ActiveTab and
        /// Helper_SwitchTab cast directly between this enum and the int.
        /// </summary>
        enum eTabType
        {
            None = -1,
            ValidCades = 0,
            NewValid = 1
        }


        public class PadesTab
        {
            public string FileName { get; set; }
        }
        /// <summary>
        /// Holds the CAdES form fields. DetatchFileSource is passed to the validator only when
        /// DetatchFile is true.
        /// </summary>
        public class CadesTab
        {
            public string FileName { get; set; }
            public bool DetatchFile { get; set; }
            public string DetatchFileSource { get; set; }
        }
        private ValidationType _selectedValidation = ValidationType.Pades;  //Pades
        private bool _isNewPades = false;
        private object _validationResult;
        /// <summary>
        /// Starting folder for the file dialogs; each successful pick moves it to the chosen file's
        /// folder. Helper_GetInitDirectory falls back to the Personal folder if this path does not
        /// exist.
        /// </summary>
        private string _InitSearchDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Uses the shared weak-reference messenger, so the registration does not keep this view
        /// model alive by itself.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;

        private CadesTab _formCadesTabData;
        public CadesTab FormCadesTabData
        {
            get { return _formCadesTabData; }
            set
            {
                _formCadesTabData = value;
                OnPropertyChanged("FormCadesTabData");
            }
        }

        public bool Form_IsNewPades
        {
            get { return _isNewPades; }
            set
            {
                _isNewPades = value;
                OnPropertyChanged("Form_IsNewPades");
            }
        }

        /// <summary>
        /// Raises a change for the whole CadesTab object because its own properties raise no
        /// notifications; without this the bound fields would not show newly picked paths.
        /// </summary>
        private void FormCadesTabData_Refresh()
        {
            base.OnPropertyChanged("FormCadesTabData");
        }






        /// <summary>
        /// Becomes true only under a DebugAll licence with the ValidationControl_ShowTabs feature
        /// flag; otherwise it keeps its default.
        /// </summary>
        public PropertyModelView<bool> Form_ShowTabs { get; set; } = new PropertyModelView<bool>();

        /// <summary>
        /// Holds the selected tab index that the tab control binds to; it is cast to eTabType to
        /// decide where drops and validation go.
        /// </summary>
        public PropertyModelViewMvvM<int> Form_TabIndexSelected { get; set; } = new PropertyModelViewMvvM<int>();


        public PropertyModelView<ValidationControl_Cades_ViewModel> FormCades_ValidationControl { get; set; } = new PropertyModelView<ValidationControl_Cades_ViewModel>();

        public PropertyModelViewMvvM<ListValidatedFiles_ViewModel> FormNewValidationControl { get; set; } = new PropertyModelViewMvvM<ListValidatedFiles_ViewModel>();


        public PropertyModelView<string> FormValidCadesResult { get; set; } = new PropertyModelView<string>();


        #region Licencing
        private ILicenceManager _licManager;
        #endregion


        /// <summary>
        /// The steps run in order: form data, child controls, commands, messenger registration,
        /// licence check, and last the switch to the NewValid tab.
        /// </summary>
        public SignatureValidation_ViewModel()
        {
            FormCadesTabData = new CadesTab();
            // FileName is still null at this point, so GetDirectoryName returns null.
            // Helper_GetInitDirectory then finds that null is not an existing folder and falls
            // back to the Personal folder.
            _InitSearchDirectory = Path.GetDirectoryName(FormCadesTabData.FileName);

            FormCades_ValidationControl.Value = new ValidationControl_Cades_ViewModel();
            FormNewValidationControl.Value = new ListValidatedFiles_ViewModel();


            Form_IsNewPades = true;

            InitCommands();

            // Registration must happen here so that files dropped before any user action still
            // reach the NewValid tab.
            Register_MessageNotifications();

            //Vypne formulářové prvky pokud tomu tak je

            var flags = SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>();

            #region Nastavení prvků dle licencí
            //Nastavení prvků dle verze licenční

            _licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();

            if (_licManager.Get_ValidityInfo().LicenceType == eLicenceType.DebugAll && flags.HasFeature(Enums.eFeatureType.ValidationControl_ShowTabs))
            {
                Form_ShowTabs.Value = true;
            }
            #endregion



            // Sets the index to 1, so the list-based validation tab is shown first and receives
            // drops.
            Helper_SwitchTab(eTabType.NewValid);
        }

        /// <summary>
        /// Binds each ICommand to its handler. The bindings must be created before the view reads
        /// the command properties, which is why the constructor calls this method.
        /// </summary>
        void InitCommands()
        {
            Command_LoadCadesPath = new RelayCommand(Command_LoadCadesPath_Action);

            Command_LoadDetatchedSourcePath = new RelayCommand(Command_DetatchedSource_Action);

            Command_ValidateCades = new RelayCommand(Command_Validate_Cades_Action);

            Command_TabSelect_Changed = new RelayCommand(Command_TabSelect_Changed_Action);


        }
        public ICommand Command_LoadCadesPath { get; private set; }
        public ICommand Command_LoadDetatchedSourcePath { get; private set; }
        public ICommand Command_ValidateCades { get; private set; }

        public ICommand Command_TabSelect_Changed { get; private set; }
        /// <summary>
        /// Lets the user pick a signature file. A cancelled dialog returns false, which leaves both
        /// FileName and the start folder unchanged.
        /// </summary>
        void Command_LoadCadesPath_Action()
        {
            var openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = Helper_GetInitDirectory(),
                AddExtension = true,
                Filter = "*.Cades|*.cades|všechny soubory|*.*",
                DefaultExt = "*.cades"
            };
            var result = openFileDialog.ShowDialog();

            if (result != null && result.Value)
            {
                FormCadesTabData.FileName = openFileDialog.FileName;
                _InitSearchDirectory = Path.GetDirectoryName(openFileDialog.FileName);
            }
            // Runs even after a cancelled dialog, which only rebinds the unchanged data.
            FormCadesTabData_Refresh();
        }

        /// <summary>
        /// Picks the detached source file. It follows the same rules as the signature picker but
        /// offers no extension filter.
        /// </summary>
        void Command_DetatchedSource_Action()
        {
            var openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = Helper_GetInitDirectory(),
                AddExtension = true,
                Filter = "všechny soubory|*.*",
                DefaultExt = "*.*"
            };
            var result = openFileDialog.ShowDialog();

            if (result != null && result.Value)
            {
                FormCadesTabData.DetatchFileSource = openFileDialog.FileName;
                _InitSearchDirectory = Path.GetDirectoryName(openFileDialog.FileName);
            }
            FormCadesTabData_Refresh();
        }

        void Command_Validate_Cades_Action()
        {
            Validate_Cades();
        }

        /// <summary>
        /// Only a switch to the ValidCades tab changes _selectedValidation; other tabs leave it as
        /// it was.
        /// </summary>
        void Command_TabSelect_Changed_Action()
        {
            var activeTab = Helper_ActiveTab();
            if (activeTab == eTabType.ValidCades)
            {
                _selectedValidation = ValidationType.Cades;
            }
        }

        #region MessageService
        /// <summary>
        /// The messenger lambda passes each drop message through RegisterHelper.Filter with this
        /// view model's MessageTokenId before NotificationMessageReceived sees it.
        /// </summary>
        private void Register_MessageNotifications()
        {

            _messenger.Register<SignatureValidation_ViewModel, UtilsMvvm.TokenMessage<Message_DragAndDrop_Files>>(
                this,
               (r, m) =>
               {
                   Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, NotificationMessageReceived);
               });
        }
        /// <summary>
        /// Forwards dropped file paths only while the NewValid tab (index 1) is active; on any
        /// other tab the drop is ignored.
        /// </summary>
        private void NotificationMessageReceived(SignatureValidation_ViewModel vm, UtilsMvvm.TokenMessage<Message_DragAndDrop_Files> msg)
        {
            var activeTab = Helper_ActiveTab();
            if (activeTab == eTabType.NewValid)
            {
                FormNewValidationControl.Value.API_Invoke_DragDropFiles(msg.Content.Files);

                return;
            }


        }
        #endregion



        /// <summary>
        /// Validates the file in FormCadesTabData and builds one row per signature result. Any
        /// exception along the way is logged and reported in a dialog instead of being rethrown.
        /// </summary>
        private void Validate_Cades()
        {
            // An empty or missing file name returns silently, so the previous result on screen
            // stays as it was.
            if (string.IsNullOrEmpty(FormCadesTabData.FileName))
            {
                return;
            }


            try
            {
                var sigValidatorCades = new CadesValidator();
                ValidationResultVO[] validationResult;


                // The busy cursor applies only while the validator runs; it is removed when the
                // using block ends, even if Validate throws.
                using (new OverrideCursor(Cursors.AppStarting))
                {

                    //Detached Source (Jen pokud je zadán)
                    string detatchFile = null;
                    // A path picked earlier is ignored while the DetatchFile flag is false; the
                    // validator then gets null as the detached source.
                    if (FormCadesTabData.DetatchFile)
                    {
                        detatchFile = FormCadesTabData.DetatchFileSource;
                    }
                    validationResult = sigValidatorCades.Validate(FormCadesTabData.FileName, detatchFile, new ValidateSettingsVO());
                }

                // All returns true for an empty array, so a file with zero signature results shows
                // "True" here.
                bool allValid = validationResult.All(x => x.ValidState == SBCAdES.TSBCAdESSignatureValidity.Valid);


                FormValidCadesResult.Value = allValid.ToString();

                var formAnswer = new ValidationControl_Cades_Model();
                var items = new List<ValidationControl_Cades_Model_SignItem>();

                foreach (var item in validationResult)
                {
                    var model = new ValidationControl_Cades_Model_SignItem();

                    model.Valid = item.ValidState == SBCAdES.TSBCAdESSignatureValidity.Valid;

                    //Řádek
                    model.Title = item.SigningCert.SubjectName.CommonName;
                    // Title and Subject both come from the signing certificate's common name; this
                    // call fills the remaining row fields.
                    Validate_Cades_SetModelItem(model, item);

                    items.Add(model);
                }

                formAnswer.Items = items.ToArray();


                FormCades_ValidationControl.Value.SetData(formAnswer);

            }
            catch (Exception e)
            {
                LogGlobal.Get().LogError(e);

                GlobalDialogs.Show_InfoDialog("Ověření se nezdařilo");

            }
        }


        /// <summary>
        /// Fills the certificate type text, the pseudonym flag, a full text log of every checked
        /// certificate and the state and reason columns for one signature.
        /// </summary>
        private void Validate_Cades_SetModelItem(ValidationControl_Cades_Model_SignItem model, ValidationResultVO input)
        {

            model.Subject = input.SigningCert.SubjectName.CommonName;

            var cpd = new CertPropertiesDetector();
            cpd.Analyze(input.SigningCert);

            // The labels are joined with commas. For example, a certificate with both a qualified
            // signature and a qualified seal gives the seal label, a comma, then the signature
            // label, in the order Helper_GetCertTypesInfo checks them.
            var certTypes = Helper_GetCertTypesInfo(cpd);
            model.CertType = string.Join(",", certTypes);
            model.SubjectHasPseudonym = cpd.Has_SubjectPseudonym;







            // Each certificate gets a block made of two separator lines, its subject DN, its
            // validity and joined reasons, a dash line and the validator's own log text.
            StringBuilder sb = new StringBuilder();
            foreach (var validResult in input.CertValidResults)
            {

                sb.AppendLine("============================================================");
                sb.AppendLine("============================================================");
                sb.AppendLine("Subject: " + validResult.Cert.SubjectRDN.SaveToDNString());
                sb.AppendLine($"Validity: {validResult.Validity}");
                sb.AppendLine("Validity reason: " + string.Join(",", validResult.Reasons.Select(x => x.ToString())));

                sb.AppendLine("------------------------------------------------------------");
                sb.AppendLine(validResult.ValidationLog);

            }

            model.DetailValidation = sb.ToString();




            // A valid signature shows "ok" with an empty reason.
            if (input.ValidState == SBCAdES.TSBCAdESSignatureValidity.Valid)
            {
                model.ValidState = "ok";
                model.ValidReason = "";
            }
            else
            {
                //Pokud je nevalidní najdi první nevalidní certifikát
                var firstErr = input.CertValidResults.FirstOrDefault(x => x.Validity != 0);
                // For an invalid signature, the first certificate whose Validity is not zero
                // supplies the state and reasons. If every certificate reports zero, ValidState
                // and ValidReason keep whatever values the model had before.
                if (firstErr != null)
                {
                    model.ValidState = firstErr.Validity.ToString();
                    model.ValidReason = string.Join(",", firstErr.Reasons.Select(x => x.ToString()));

                    return;
                }

            }
        }

        /// <summary>
        /// Adds one fixed label for each capability flag the detector reports, in a set order. A
        /// certificate with no flags gives an empty list and so an empty CertType.
        /// </summary>
        private static List<string> Helper_GetCertTypesInfo(CertPropertiesDetector cpd)
        {
            var result = new List<string>();
            if (cpd.Has_PublicKeyOnQualifyDevice)
            {
                result.Add("Klíč generován kvalifikovaným prostředkem QCSD");
            }


            if (cpd.Has_QualifySeal)
            {
                result.Add("Kvalifikovaná pečeť");
            }


            if (cpd.Has_QualifySignature)
            {
                result.Add("Kvalifikovaný podpis");
            }

            if (cpd.Has_ZarucenaSeal)
            {
                result.Add("Zaručená pečeť");
            }


            if (cpd.Has_ZarucenaSignature)
            {
                result.Add("Zaručený podpis");
            }



            return result;
        }
        /// <summary>
        /// Checks the folder each time a dialog opens, because a folder remembered earlier may have
        /// been removed since.
        /// </summary>
        private string Helper_GetInitDirectory()
        {
            if (!Directory.Exists(_InitSearchDirectory))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return _InitSearchDirectory;
        }

        /// <summary>
        /// An index outside the enum values still casts, but it then matches none of the tab
        /// checks, so drops and tab changes do nothing.
        /// </summary>
        private eTabType Helper_ActiveTab()
        {
            return (eTabType)Form_TabIndexSelected.Value;
        }
        /// <summary>
        /// Writing the index notifies the bound tab control, which switches the visible tab.
        /// </summary>
        private void Helper_SwitchTab(eTabType etab)
        {
            Form_TabIndexSelected.Value = (int)etab;
        }
    }
}
