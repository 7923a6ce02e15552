/*
 * Keeps a list of files whose signatures have been validated and runs new validations behind a
 * modal progress window. Files from drag and drop or from the file dialog both go through
 * API_Invoke_DragDropFiles, which runs ValidateFilesWithSigns on a background task and talks to
 * the progress window through WeakReferenceMessenger messages tagged with that window's token.
 * Results are merged into _sourceData, the model store keyed by Guid, and UpdateDataFromSource
 * then rebuilds the bound Form_ValidatedFiles rows from it. Rows the user has locked survive the
 * next run, while unlocked rows are replaced by the new results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes.ValidateSigns;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.General;
using RENBERA.PDFSignerPlus.ViewModel.Windows.SignatureValidation;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Windows.General;
using RENBERA.PDFSignerPlus.Views.Windows.SignatureValidation;
using RENBERA.Signing.Tools;
using Microsoft.Win32;
using nsoftware.SecureBlackbox;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.SignatureValidation
{
    /// <summary>
    /// View model for the validated-files list, with lock, unlock, detail and choose-file commands
    /// bound by row Guid.
    /// </summary>
    public class ListValidatedFiles_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// Bound rows; UpdateDataFromSource empties and refills this same instance rather than
        /// assigning a new collection, so existing bindings stay attached.
        /// </summary>
        public ObservableCollection<VFileDataItem> Form_ValidatedFiles { get; set; } = new ObservableCollection<VFileDataItem>();

        public ICommand Command_DetailClick { get; private set; }
        public ICommand Command_ItemLock_Click { get; private set; }

        public ICommand Command_ItemUnLock_Click { get; private set; }

        public ICommand Command_ChooseFileForValidate { get; private set; }

        /// <summary>
        /// Validation models keyed by their own Id; each display row built from a model gets that
        /// same Id, which is how rows, lock state and the detail command find their model.
        /// </summary>
        private Dictionary<Guid, ValidateFileData_Model> _sourceData = new Dictionary<Guid, ValidateFileData_Model>();
        private IMessenger _messenger = WeakReferenceMessenger.Default;

        /// <summary>
        /// Set only while API_Invoke_DragDropFiles is running; the finally block detaches its
        /// handlers and nulls it, and ProgressDialog_Cancel dereferences it.
        /// </summary>
        private ValidateFilesWithSigns _validatePdfFiles;
        /// <summary>
        /// Token of the current progress window's view model, attached to every message sent to it
        /// and used to filter cancel messages.
        /// </summary>
        private Guid _progressWindow_TokenId;
        /// <summary>
        /// Number of files whose validation has started in the current run, sent to the progress
        /// window as its position.
        /// </summary>
        private int _validatePdfFiles_ProgressCounter = 0;

        public ListValidatedFiles_ViewModel()
        {
            // _sourceData is still empty here, so the list starts with no rows.
            UpdateDataFromSource();


            InitCommands();
        }


        /// <summary>
        /// Blocks the caller until the progress window closes, because ShowDialog is modal and the
        /// validation task is only started from the window's Loaded event.
        /// </summary>
        public void API_Invoke_DragDropFiles(string[] files)
        {
            try
            {
                // A fresh validator per run; its two progress handlers are detached again in
                // finally.
                _validatePdfFiles = new ValidateFilesWithSigns();
                _validatePdfFiles.EventProgressValidateFileBefore += _validatePdfFiles_EventProgressValidateFileBefore;
                _validatePdfFiles.EventProgressValidateSigBefore +=
                    _validatePdfFiles_EventProgressValidateSigBefore;

                // Reset so the first file of this run reports progress 1, not a continuation of
                // the previous run.
                _validatePdfFiles_ProgressCounter = 0;
                var totalFiles = files.Length;
                var _progressWindow = new UniversalProgressWindow();
                var _progressVM = new UniversalProgressWindow_ViewModel();
                _progressWindow_TokenId = _progressVM.MessageTokenId;
                _progressVM.Form_Title = "Ověřuji";

                _progressWindow.DataContext = _progressVM;
                // Hands cancel messages, together with the current token, to RegisterHelper.Filter
                // with ProgressDialog_Cancel as the handler; every exit path unregisters this
                // again.
                _messenger.Register<ListValidatedFiles_ViewModel, TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(
                    this, (r, m) =>
                    {
                        RegisterHelper.Filter(_progressWindow_TokenId, r, m, ProgressDialog_Cancel);
                    });


                // Created cold so it can be started from Loaded, after the window exists to
                // receive NM_Init and progress messages.
                var validateTask = new Task(() =>
                {
                    var t_data = _validatePdfFiles.Run(files.ToArray());
                    // Waits one second after Run returns before the list is updated and the window
                    // closed.
                    System.Threading.Thread.Sleep(1000);
                    // The bound collections and the window belong to the UI thread, so the merge
                    // and the close are marshalled there. UpdateSourceData must come first,
                    // because it reads lock flags from the rows that UpdateDataFromSource is about
                    // to replace.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UpdateSourceData(t_data);
                        UpdateDataFromSource();
                        _progressWindow.Close();
                    });
                });

                // On failure: drop the cancel registration, log, inform the user, and close the
                // window so ShowDialog returns.
                validateTask.ContinueWith((x) =>
                {
                    _messenger.Unregister<TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this);
                    LogGlobal.Get().LogError(x.Exception.Message, x.Exception);
                    GlobalDialogs.Show_InfoDialog("Došlo k chybě ověření souboru");
                    Application.Current.Dispatcher.Invoke(() => { _progressWindow.Close(); });
                }, TaskContinuationOptions.OnlyOnFaulted);

                // On success only the registration is dropped; the task body has already closed
                // the window.
                validateTask.ContinueWith((x) =>
                {
                    _messenger.Unregister<TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this);
                }, TaskContinuationOptions.OnlyOnRanToCompletion);


                _progressWindow.Loaded += (obj, routeEventArgs) =>
                {
                    // Sends the total file count first so the progress range is known before any
                    // NM_Update arrives, then starts validation.
                    _messenger.Send<TokenMessage<UniversalProgressWindow_ViewModel.NM_Init>>(
                        new TokenMessage<UniversalProgressWindow_ViewModel.NM_Init>(_progressWindow_TokenId,
                            new UniversalProgressWindow_ViewModel.NM_Init(totalFiles)));

                    validateTask.Start();
                };

                // Returns once either the task body or the faulted continuation closes the window;
                // the finally block runs after that.
                _progressWindow.ShowDialog();




                return;
            }
            catch (Exception e)
            {
                // Covers failures in setup or while the dialog is shown; unregistering is harmless
                // even when Register was never reached.
                _messenger.Unregister<TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this);
                LogGlobal.Get().LogError(e.Message, e);
                GlobalDialogs.Show_InfoDialog("Chyba pri provadeni akce");
            }
            finally
            {
                // Null when the validator constructor threw before the field was assigned.
                if (_validatePdfFiles != null)
                {
                    _validatePdfFiles.EventProgressValidateFileBefore -= _validatePdfFiles_EventProgressValidateFileBefore;
                    _validatePdfFiles.EventProgressValidateSigBefore -= _validatePdfFiles_EventProgressValidateSigBefore;
                }
                _validatePdfFiles = null;
            }
        }

        /// <summary>
        /// Puts a per-signature status line into the progress window; for Index 2, Total 3 and a
        /// certificate whose CN is Example, the text is "2 z 3 podpis: Example".
        /// </summary>
        private void _validatePdfFiles_EventProgressValidateSigBefore(object sender,
            ValidateFilesWithSigns.ProgressSigEventArgs e)
        {
            var titleSig = string.Format("{0} z {1} podpis: {2}", e.Index, e.Total, GetSigTitle(e.SigCert));

            _messenger.Send<TokenMessage<UniversalProgressWindow_ViewModel.NM_Update_Text>>(
                new TokenMessage<UniversalProgressWindow_ViewModel.NM_Update_Text>(_progressWindow_TokenId,
                    new UniversalProgressWindow_ViewModel.NM_Update_Text(titleSig)));
        }

        /// <summary>
        /// Decodes the subject RDN into name/value pairs and returns the value of the first pair
        /// whose name is CN, compared case-insensitively; returns an empty string for a null
        /// certificate or when no CN pair exists.
        /// </summary>
        private string GetSigTitle(Certificate signCert)
        {
            if (signCert != null)
            {
                var cn = CertIssuerSubjectDecoder.Decode(signCert.SubjectRDN);
                if (cn.Any(x => string.Compare(x.Item1, "CN", true) == 0) == true)
                {
                    return cn.First(x => string.Compare(x.Item1, "CN", true) == 0).Item2;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Counts each file as it starts and sends the running count, so with three files the
        /// window receives 1, 2 and 3.
        /// </summary>
        private void _validatePdfFiles_EventProgressValidateFileBefore(object sender,
            ValidateFilesWithSigns.ProgressEventArgs e)
        {
            _validatePdfFiles_ProgressCounter = _validatePdfFiles_ProgressCounter + 1;

            _messenger.Send<TokenMessage<UniversalProgressWindow_ViewModel.NM_Update>>(
                new TokenMessage<UniversalProgressWindow_ViewModel.NM_Update>(_progressWindow_TokenId,
                    new UniversalProgressWindow_ViewModel.NM_Update(_validatePdfFiles_ProgressCounter)));
        }


        /// <summary>
        /// Uses the recipient passed by the messenger, which is this instance; what Run returns
        /// after cancelling is decided by ValidateFilesWithSigns.
        /// </summary>
        private void ProgressDialog_Cancel(ListValidatedFiles_ViewModel vm,
            TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel> msg)
        {
            vm._validatePdfFiles.CancelRun();
        }


        /// <summary>
        /// The lock, unlock and detail commands take the Guid of a row; the choose-file command
        /// takes no parameter.
        /// </summary>
        private void InitCommands()
        {
            Command_DetailClick = new RelayCommand<Guid>(Command_DetailClick_Action);
            Command_ItemLock_Click = new RelayCommand<Guid>(Command_ItemLock_Click_Action);
            Command_ItemUnLock_Click = new RelayCommand<Guid>(Command_ItemUnLock_Click_Action);
            Command_ChooseFileForValidate = new RelayCommand(Command_ChooseFileForValidate_Action);
        }

        /// <summary>
        /// Single-file picker starting in the user's documents folder; the filter lists all files
        /// first, so that view is shown by default.
        /// </summary>
        private void Command_ChooseFileForValidate_Action()
        {
            var f = new OpenFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                Multiselect = false,
                Filter = "All files(*.*)|*.*|PDF(*.pdf)|*.pdf",
                DefaultExt = "*.pdf"
            };

            var res = f.ShowDialog();
            // ShowDialog returns bool?, and only an explicit true counts as a chosen file; cancel
            // or null does nothing.
            if (res.HasValue == true && res.Value == true)
            {
                // Reuses the drag-and-drop path with a one-element array, so a chosen file gets
                // the same progress window and merge behaviour.
                API_Invoke_DragDropFiles(new string[] { f.FileName });
            }

            return;
        }

        /// <summary>
        /// Returns silently for an unknown Guid; otherwise it opens a modal detail window with the
        /// file name and the full signature list, owned by OwnerWindow and centred on screen.
        /// </summary>
        private void Command_DetailClick_Action(Guid signId)
        {
            if (_sourceData.Keys.Contains(signId) != true)
            {
                return;
            }

            // Keys equal the models' Id values, so this finds the same entry the key check above
            // confirmed.
            var item = _sourceData.FirstOrDefault((x) => x.Value.Id == signId);
            var win_vm = new ValidatedFileDetailWindow_VM();
            win_vm.API_SetFileName(item.Value.FileName);
            win_vm.API_SetSignatures(item.Value.Signatures.ToArray());
            var win = new ValidatedFileDetailWindow(win_vm);
            WindowHelpers.SetOwners(win, win_vm, OwnerWindow);
            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.ShowDialog();
        }

        /// <summary>
        /// Marks the row as locked so UpdateSourceData and UpdateDataFromSource keep it through the
        /// next validation run; an unknown Guid is ignored.
        /// </summary>
        private void Command_ItemLock_Click_Action(Guid signId)
        {
            var item = Form_ValidatedFiles.FirstOrDefault((x) => x.Id == signId);
            if (item == null)
            {
                return;
            }

            item.IsLocked.Value = true;
        }

        /// <summary>
        /// Unlocking lets the next validation run drop this row and its model.
        /// </summary>
        private void Command_ItemUnLock_Click_Action(Guid signId)
        {
            var item = Form_ValidatedFiles.FirstOrDefault((x) => x.Id == signId);
            if (item == null)
            {
                return;
            }

            item.IsLocked.Value = false;
        }


        /// <summary>
        /// Keeps only the models whose rows are locked, then appends the new results. Example: rows
        /// A locked and B unlocked, new results C and D, leaves A, C and D. Dictionary.Add throws
        /// if two entries share an Id.
        /// </summary>
        private void UpdateSourceData(List<ValidateFileData_Model> data)
        {
            var l = new List<ValidateFileData_Model>();
            var lockedIds = new HashSet<Guid>(Form_ValidatedFiles.Where((x) => x.IsLocked.Value == true)
                .Select((x) => x.Id).ToArray());
            foreach (var x in _sourceData.ToArray())
            {
                if (lockedIds.Contains(x.Key) == true)
                {
                    l.Add(x.Value);
                }
            }

            l.AddRange(data);

            _sourceData.Clear();

            foreach (var d in l)
            {
                _sourceData.Add(d.Id, d);
            }
        }


        /// <summary>
        /// Locked rows whose model still exists are reused as the same objects and placed first;
        /// every other model gets a freshly built row, in dictionary enumeration order.
        /// </summary>
        private void UpdateDataFromSource()
        {
            var l = new ObservableCollection<VFileDataItem>();
            var lockedIds = new HashSet<Guid>();

            foreach (var x in Form_ValidatedFiles.Where((x) => x.IsLocked.Value == true).ToArray())
            {
                if (_sourceData.ContainsKey(x.Id) == true)
                {
                    l.Add(x);
                    lockedIds.Add(x.Id);
                }
            }


            foreach (var x in _sourceData.ToArray())
            {
                if (lockedIds.Contains(x.Key) != true)
                {
                    var item = new VFileDataItem();
                    item.FileName.Value = x.Value.FileName;
                    item.Id = x.Value.Id;
                    // Drives whether the row shows the PDF icon rather than the generic one.
                    item.ShowImageTypePdf.Value = x.Value.FileType == ValidateFileData_Model.eFileTypes.PDF;
                    item.ValidationSuccess.Value = x.Value.ValidationSuccess;
                    // At most four signature chips per row, so a file with six signatures shows
                    // four; the detail window shows the full list.
                    foreach (var s in x.Value.Signatures.Take(4))
                    {
                        // A chip is marked valid only for Valid; Invalid and CantDeternine both
                        // show as not valid.
                        item.Signatures.Add(new VFileDataItem_Signature(
                            s.ValidationResult == ValidateSignature_Model.eValidationResult.Valid, s.SignatureName));
                    }

                    l.Add(item);
                }
            }

            // Refilled in place so the bound collection instance never changes.
            Form_ValidatedFiles.Clear();
            foreach (var x in l)
            {
                Form_ValidatedFiles.Add(x);
            }
        }

        /// <summary>
        /// Fills _sourceData with three sample files holding two or three signatures each, builds
        /// their rows and locks all of them. Keys come from each model's Id, so the two models
        /// sharing a file name do not collide.
        /// </summary>
        private void InitFakeDataModel()
        {
            var model = new ValidateFileData_Model().Set((x) =>
            {
                x.FileName = "Pokus.pdf";
                x.FileType = ValidateFileData_Model.eFileTypes.PDF;
                x.Signatures.Add(new ValidateSignature_Model(true, "podpis1").Set((a) =>
                {
                    a.SignatureName = "ahoj ja jsem";
                    a.Pseudonym = true;
                    a.ValidationResult = ValidateSignature_Model.eValidationResult.Valid;
                    a.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));

                x.Signatures.Add(new ValidateSignature_Model(true, "podpis2").Set((d) =>
                {
                    d.SignatureName = "ahoj sem";
                    d.Pseudonym = false;
                    d.ValidationResult = ValidateSignature_Model.eValidationResult.CantDeternine;
                    d.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));
            });

            _sourceData.Add(model.Id, model);

            var model2 = new ValidateFileData_Model().Set((x) =>
            {
                x.FileName = "Pokus2.pdf";
                x.FileType = ValidateFileData_Model.eFileTypes.PDF;
                x.Signatures.Add(new ValidateSignature_Model(true, "podpi1").Set((a) =>
                {
                    a.SignatureName = "aja jsem";
                    a.Pseudonym = false;
                    a.ValidationResult = ValidateSignature_Model.eValidationResult.Valid;
                    a.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));

                x.Signatures.Add(new ValidateSignature_Model(true, "podpi2").Set((d) =>
                {
                    d.SignatureName = "asem";
                    d.Pseudonym = false;
                    d.ValidationResult = ValidateSignature_Model.eValidationResult.Invalid;
                    d.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));

                x.Signatures.Add(new ValidateSignature_Model(true, "podpi2").Set((d) =>
                {
                    d.SignatureName = "asem";
                    d.Pseudonym = false;
                    d.ValidationResult = ValidateSignature_Model.eValidationResult.Invalid;
                    d.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));
            });

            _sourceData.Add(model2.Id, model2);

            var model3 = new ValidateFileData_Model().Set((x) =>
            {
                x.FileName = "Pokus2.pdf";
                x.FileType = ValidateFileData_Model.eFileTypes.Other;
                x.Signatures.Add(new ValidateSignature_Model(true, "podpi1").Set((a) =>
                {
                    a.SignatureName = "aja jsem";
                    a.Pseudonym = true;
                    a.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));

                x.Signatures.Add(new ValidateSignature_Model(true, "podpi2").Set((d) =>
                {
                    d.SignatureName = "asem";
                    d.Pseudonym = false;
                    d.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));

                x.Signatures.Add(new ValidateSignature_Model(true, "podpi2").Set((e) =>
                {
                    e.SignatureName = "asem";
                    e.Pseudonym = false;
                    e.SignatureType = ValidateSignature_Model.eSignatureType.DocumentTimestamp;
                }));
            });
            _sourceData.Add(model3.Id, model3);
            UpdateDataFromSource();
            // Locking every sample row keeps them in the list through the next validation run.
            foreach (var item in Form_ValidatedFiles)
            {
                item.IsLocked.Value = true;
            }
        }

        /// <summary>
        /// One displayed file row; its observable wrappers carry the icon flag, name, lock state
        /// and overall result to the view.
        /// </summary>
        public class VFileDataItem
        {
            public PropertyModelViewMvvM<bool> ShowImageTypePdf { get; set; } = new PropertyModelViewMvvM<bool>();

            public PropertyModelViewMvvM<string> FileName { get; set; } = new PropertyModelViewMvvM<string>();

            public PropertyModelViewMvvM<bool> IsLocked { get; set; } = new PropertyModelViewMvvM<bool>();

            public PropertyModelViewMvvM<bool> ValidationSuccess { get; set; } = new PropertyModelViewMvvM<bool>();

            public Guid Id { get; set; }

            public ObservableCollection<VFileDataItem_Signature> Signatures { get; set; } =
                new ObservableCollection<VFileDataItem_Signature>();


            public VFileDataItem()
            {
                // A fresh Guid by default; UpdateDataFromSource overwrites it with the model's Id
                // so rows and models match.
                Id = Guid.NewGuid();
            }

            /// <summary>
            /// Applies the action to this row and returns it, so a row can be built and configured
            /// in one expression.
            /// </summary>
            public VFileDataItem Set(Action<VFileDataItem> action)
            {
                action.Invoke(this);
                return this;
            }
        }

        /// <summary>
        /// One signature chip in a row, holding its validity and the displayed signature name.
        /// </summary>
        public class VFileDataItem_Signature
        {
            public PropertyModelViewMvvM<bool> IsValid { get; set; } = new PropertyModelViewMvvM<bool>();

            public PropertyModelViewMvvM<string> SinatureName { get; set; } = new PropertyModelViewMvvM<string>();

            public VFileDataItem_Signature()
            {
            }

            /// <summary>
            /// Stores the values in the observable wrappers; the parameterless constructor leaves
            /// both at their defaults.
            /// </summary>
            public VFileDataItem_Signature(bool isValid, string sigName)
            {
                IsValid.Value = isValid;
                SinatureName.Value = sigName;
            }
        }
    }
}
