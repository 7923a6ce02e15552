/*
 * Drives the merge tool window, where the user builds an ordered list of PDF files and joins them
 * into one output file. Files arrive either from the open-file dialog or as a
 * Message_SelectedFiles sent through the messenger with this instance's token. Both paths go
 * through Helper_AddFiles, which skips duplicates, reads page counts and picks a default
 * destination folder, and are followed by a reindex. The up, down and delete commands find items
 * by the 1-based Order that the reindex assigns. RunMerge validates the form, then runs the merge
 * on a background task while a modal progress window shows progress and can cancel it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.General;
using RENBERA.PDFSignerPlus.Views.Windows.General;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Tools
{
    internal class ToolMergeWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Commands        

        /// <summary>
        /// Payload for files handed to this window from elsewhere; it is only acted on when sent
        /// with this view model's MessageTokenId.
        /// </summary>
        public class Message_SelectedFiles
        {
            public String[] Files;
        }

        #endregion

        #region Properties

        private ObservableCollection<FilesForMerge_Item> _Form_FilesForMerge;
        public ObservableCollection<FilesForMerge_Item> Form_FilesForMerge
        {
            get { return _Form_FilesForMerge; }
            set { _Form_FilesForMerge = value; OnPropertyChanged(nameof(Form_FilesForMerge)); }
        }

        /// <summary>
        /// Computed on each read with no backing field, so code that changes the list must call
        /// Refresh_Form_TotalCountPages for the view to update.
        /// </summary>
        public Int32 Form_TotalCountPages
        {
            get
            {
                return Form_FilesForMerge.Sum(x => x.CountPages);
            }
        }

        private string _form_DestDirectory;
        public string Form_DestDirectory
        {
            get { return _form_DestDirectory; }
            set { _form_DestDirectory = value; OnPropertyChanged(nameof(Form_DestDirectory)); }
        }

        private string _form_FileName;
        public string Form_FileName
        {
            get { return _form_FileName; }
            set { _form_FileName = value; OnPropertyChanged(nameof(Form_FileName)); }
        }

        #endregion

        public ToolMergeWindow_ViewModel()
        {
            // A fresh token per instance lets messenger messages be addressed to this window only,
            // even when several merge windows are open.
            MessageTokenId = Guid.NewGuid();

            Form_FilesForMerge = new ObservableCollection<FilesForMerge_Item>();

            SharedCommandsInit();
            InitCommands();
            Register_Notifications();


            // Default output name; the destination folder is filled in later from the first added
            // file.
            Form_FileName = "Merge.pdf";
        }

        #region Commands

        public ICommand Command_SelectFile { get; private set; }
        public ICommand Command_RunMerge { get; private set; }
        public ICommand Command_OpenSelectedFile { get; private set; }
        public ICommand Command_SelectDestFolder { get; private set; }

        public ICommand Command_ListFilesItem_Up { get; private set; }
        public ICommand Command_ListFilesItem_Down { get; private set; }
        public ICommand Command_ListFilesItem_Delete { get; private set; }

        private void InitCommands()
        {
            Command_SelectFile = new RelayCommand(Command_SelectFile_Action);
            Command_RunMerge = new RelayCommand(Command_RunMerge_Action);
            Command_OpenSelectedFile = new RelayCommand(Command_OpenSelectedFile_Action);
            Command_SelectDestFolder = new RelayCommand(Command_SelectDestFolder_Action);

            Command_ListFilesItem_Delete = new RelayCommand<int>(Command_ListFilesItem_Delete_Action);
            Command_ListFilesItem_Up = new RelayCommand<int>(Command_ListFilesItem_Up_Action);
            Command_ListFilesItem_Down = new RelayCommand<int>(Command_ListFilesItem_Down_Action);
        }

        /// <summary>
        /// Order is the 1-based position from the last reindex, so order 2 maps to index 1. The
        /// path is also dropped from the duplicate set, so the same file can be added again later,
        /// and then Order and the first/last flags are rebuilt for the shorter list.
        /// </summary>
        private void Command_ListFilesItem_Delete_Action(int order)
        {
            var _itemIndex = Helper_FilesForMerge_Get_Index_ByOrder(order);

            _fileDuplicitDetector.Remove(_Form_FilesForMerge[_itemIndex].FileFullFileName);
            _Form_FilesForMerge.RemoveAt(_itemIndex);

            Helper_FilesForMerge_Reindex();

            Refresh_Form_FilesForMerge();

            Refresh_Form_TotalCountPages();
        }

        private void Command_ListFilesItem_Up_Action(int order)
        {
            var _itemIndex = Helper_FilesForMerge_Get_Index_ByOrder(order);

            if (_itemIndex == 0) //first = nothing to move
                return;

            // Swaps with the previous item. Example: with orders 1, 2, 3, moving order 3 up swaps
            // indexes 2 and 1, and the reindex then gives the moved item order 2.
            var _tmpItem = this._Form_FilesForMerge[_itemIndex - 1];

            this._Form_FilesForMerge[_itemIndex - 1] = this._Form_FilesForMerge[_itemIndex];
            this._Form_FilesForMerge[_itemIndex] = _tmpItem;

            // The reindex must follow the swap because later up, down and delete calls find items
            // by Order. When the moved item came from index 1 it is now first, so the default
            // destination folder follows it.
            Helper_FilesForMerge_Reindex();

            Refresh_Form_FilesForMerge();

            //Nastevani destination folde = Prvni zaznam v seznamu
            if (_itemIndex == 1)
                Helper_SetDefaultDestFolder();
        }

        private void Command_ListFilesItem_Down_Action(int order)
        {
            var _itemIndex = Helper_FilesForMerge_Get_Index_ByOrder(order);

            // Moving the last item down would run past the end, so it is ignored. Moving the item
            // at index 0 down puts its neighbour first, which is why that case resets the
            // destination folder afterwards.
            if (_itemIndex == _Form_FilesForMerge.Count - 1) //last = nothing to move
                return;

            var _tmpItem = this._Form_FilesForMerge[_itemIndex];

            this._Form_FilesForMerge[_itemIndex] = this._Form_FilesForMerge[_itemIndex + 1];
            this._Form_FilesForMerge[_itemIndex + 1] = _tmpItem;

            Helper_FilesForMerge_Reindex();

            Refresh_Form_FilesForMerge();

            //Nastevani destination folde = Prvni zaznam v seznamu
            if (_itemIndex == 0)
                Helper_SetDefaultDestFolder();
        }

        /// <summary>
        /// Vyber jednoho a vice souboru
        /// </summary>
        private void Command_SelectFile_Action()
        {
            // Multiselect lets several PDFs be chosen at once; they are added in the order of
            // FileNames.
            Microsoft.Win32.OpenFileDialog openFileDialog = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                AddExtension = true,
                Multiselect = true,
                Filter = $"pdf files(*.pdf)|*.pdf",
                DefaultExt = "*.pdf"
            };

            var _openFileOk = openFileDialog.ShowDialog();

            if (_openFileOk is not null && _openFileOk == true)
            {
                Helper_AddFiles(openFileDialog.FileNames);

                // Reindexing after the add gives new items their Order and updates which item is
                // marked first and last.
                Helper_FilesForMerge_Reindex();
            }
        }

        private void Command_SelectDestFolder_Action()
        {
            using System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Form_DestDirectory = folderBrowserDialog.SelectedPath;
            }
        }

        private void Command_OpenSelectedFile_Action()
        {
        }

        /// <summary>
        /// Provede slouceni
        /// </summary>
        private void Command_RunMerge_Action()
        {
            try
            {
                //Kontrola
                {
                    // Each failed check shows a message and returns before any merge object or
                    // progress window is created.
                    if (string.IsNullOrEmpty(Form_DestDirectory))
                    {
                        GlobalDialogs.Show_InfoDialog("Není zadán cílový adresář");
                        return;
                    }
                    if (Form_FilesForMerge.Count == 0)
                    {
                        GlobalDialogs.Show_InfoDialog("Nejsou vybrány soubory k převodu");
                        return;
                    }
                    if (string.IsNullOrEmpty(Form_FileName))
                    {
                        GlobalDialogs.Show_InfoDialog("Nezadán název cílového souboru");
                        return;
                    }
                }

                //Inicializace Spliteru
                _pdfMerge = new PDFMerge();

                // The counter is reset for every run because the progress handler sends a running
                // total, not a per-event step.
                _pdfMerge.EventProgressFileMerge += PdfMerge_EventProgressFileMerge;
                _pdfMerge_ProgressCounter = 0;

                int totalFiles = Form_FilesForMerge.Count;


                _progressWindow = new UniversalProgressWindow();

                var _progressDialog_VM = new UniversalProgressWindow_ViewModel();
                // The progress window's token is stored so that init, update and cancel messages
                // are matched to this particular progress window.
                this._progressWindow_TokenId = _progressDialog_VM.MessageTokenId;

                _progressDialog_VM.Form_Title = "Spojuji";

                _progressWindow.DataContext = _progressDialog_VM;

                // Cancel messages from the progress window, filtered by its token, are routed to
                // ProgressDialog_Cancel. The registration is removed again when the task finishes
                // or when setup throws.
                _messenger.Register<ToolMergeWindow_ViewModel, TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this,
                                               (r, m) => RegisterHelper.Filter(_progressWindow_TokenId, r, m, ProgressDialog_Cancel));

                var _finalFile = Path.Combine(_form_DestDirectory, _form_FileName);

                Task task = new Task(() =>
                {
                    var _files = _Form_FilesForMerge.Select(x => x.FileFullFileName).ToArray();

                    // The file list is copied to an array in list order inside the task and passed
                    // to the merge in that order.
                    _pdfMerge.Run(_files, _finalFile);

                    //Pockame kvuli spravnemu zobrazeni stavu => pro male soubory by se progressbar neukazal...
                    System.Threading.Thread.Sleep(1000);

                    // The progress window was shown by ShowDialog on the UI thread, so it is
                    // closed through the application dispatcher, which also returns control from
                    // ShowDialog.
                    Application.Current.Dispatcher.Invoke(() => _progressWindow.Close());
                });

                // Runs only when the merge throws: it logs the error, tells the user and closes
                // the progress window.
                task.ContinueWith(x =>
                {
                    //DisplayError
                    LogGlobal.Get().LogError(x.Exception.Message, x.Exception);
                    GlobalDialogs.Show_InfoDialog("Došlo k selání sloučení souboru");

                    Application.Current.Dispatcher.Invoke(() => _progressWindow.Close());
                }, TaskContinuationOptions.OnlyOnFaulted);

                // Runs after every outcome, so the cancel registration is always removed; the
                // success message appears only when the task neither faulted nor was cancelled.
                task.ContinueWith(x =>
                {
                    //Uvolneni zdroju
                    _messenger.Unregister<TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this);

                    if (x.IsFaulted || x.IsCanceled)
                        return;

                    //Success - message
                    Application.Current.Dispatcher.Invoke(() => GlobalDialogs.Show_InfoDialog("Sloučení dokončeno"));
                });

                // The task starts only after the window has loaded, so the init message carrying
                // the file count reaches the progress view model before the task sends any update.
                _progressWindow.Loaded += (object obj, RoutedEventArgs routeEventArgs) =>
                {
                    //Inicializace
                    _messenger.Send(new TokenMessage<UniversalProgressWindow_ViewModel.NM_Init>(this._progressWindow_TokenId, new UniversalProgressWindow_ViewModel.NM_Init(totalFiles)));

                    task.Start();
                };

                // ShowDialog blocks this command until the progress window closes, either from the
                // task or from its fault continuation.
                _progressWindow.ShowDialog();
            }
            catch (Exception e)
            {
                // Removes the cancel registration when setup failed before the task's continuation
                // could do it.
                _messenger.Unregister<TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel>>(this);

                LogGlobal.Get().LogError(e.Message, e);

                GlobalDialogs.Show_InfoDialog("Chyba pri provadeni akce");
            }
        }

        #endregion

        #region Progress dialog

        /// <summary>
        /// Shared default WeakReferenceMessenger, which holds its recipients through weak
        /// references, so registrations do not keep this view model alive.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;
        private PDFMerge _pdfMerge;
        private int _pdfMerge_ProgressCounter;
        private UniversalProgressWindow _progressWindow;
        private Guid _progressWindow_TokenId;

        /// <summary>
        /// Each progress event raises the counter by one and sends the new total to the progress
        /// window. Example: after the third event the window receives 3, against the totalFiles
        /// sent in the init message.
        /// </summary>
        private void PdfMerge_EventProgressFileMerge(object sender, PDFMerge.ProgressEventArgs e)
        {
            _pdfMerge_ProgressCounter++;

            _messenger.Send(new TokenMessage<UniversalProgressWindow_ViewModel.NM_Update>(this._progressWindow_TokenId, new UniversalProgressWindow_ViewModel.NM_Update(_pdfMerge_ProgressCounter)));
        }


        /// <summary>
        /// The messenger passes in the view model, and the handler asks that view model's current
        /// merge object to stop.
        /// </summary>
        private void ProgressDialog_Cancel(ToolMergeWindow_ViewModel vm, TokenMessage<UniversalProgressWindow_ViewModel.NM_Cancel> msg)
        {
            vm._pdfMerge.CancelRun();
        }

        #endregion


        /// <summary>
        /// Full paths of the files currently in the list, compared as exact strings.
        /// Helper_AddFiles checks it, and the delete command removes from it.
        /// </summary>
        private HashSet<string> _fileDuplicitDetector = new();

        private void Register_Notifications()
        {
            _messenger.Register<ToolMergeWindow_ViewModel, TokenMessage<Message_SelectedFiles>>(this, (r, m) =>
            RegisterHelper.Filter(MessageTokenId, r, m, NotificationMessage_SelectedFiles));
        }

        private void NotificationMessage_SelectedFiles(ToolMergeWindow_ViewModel vm, TokenMessage<Message_SelectedFiles> msg)
        {
            vm.Helper_AddFiles(msg.Content.Files);

            vm.Helper_FilesForMerge_Reindex();
        }

        #region Helper

        private void Refresh_Form_FilesForMerge()
        {
            OnPropertyChanged(nameof(Form_FilesForMerge));
        }

        private void Refresh_Form_TotalCountPages()
        {
            OnPropertyChanged(nameof(Form_TotalCountPages));
        }

        /// <summary>
        /// Prida soubory
        /// </summary>
        /// <param name="files"></param>
        private void Helper_AddFiles(string[] files)
        {

            // A path already present is skipped. Reading the page count can throw; the file is
            // then neither added nor recorded, the error is logged, and the remaining files are
            // still processed.
            foreach (var _fileItem in files)
            {
                //Ochrana pred pridanim stejneho souboru 2x
                if (_fileDuplicitDetector.Contains(_fileItem))
                    continue;

                try
                {
                    //Vyhodnoceni pro nastaveni default destination folder
                    bool _setDefaultDestFolder = this._Form_FilesForMerge.Count == 0;

                    FilesForMerge_Item _fItem = new()
                    {
                        FileFullFileName = _fileItem,
                        FileName = Path.GetFileName(_fileItem),
                        FilePath = Path.GetDirectoryName(_fileItem),
                        CountPages = PdfInfo.PagesCount(_fileItem),
                    };

                    _Form_FilesForMerge.Add(_fItem);

                    _fileDuplicitDetector.Add(_fileItem);
                    Refresh_Form_TotalCountPages();

                    //Nastevani destination folde = Prvni pridany soubor
                    if (_setDefaultDestFolder)
                        Helper_SetDefaultDestFolder();

                }
                catch (Exception ex)
                {
                    LogGlobal.Get().LogError(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Uses the directory of whichever file is first in the list; with an empty list the
        /// current destination is kept.
        /// </summary>
        private void Helper_SetDefaultDestFolder()
        {
            //Kontrola
            if (_Form_FilesForMerge.Count == 0)
                return;

            Form_DestDirectory = Path.GetDirectoryName(this._Form_FilesForMerge[0].FileFullFileName);
        }

        /// <summary>
        /// Nastavi radovani
        /// </summary>
        private void Helper_FilesForMerge_Reindex()
        {
            //NOTE: Nastaveni radovani v list. Kvuli pohyb mezi pagingu, kdy je element na konci a zacatku
            for (int index = 0; index < this._Form_FilesForMerge.Count; index++)
            {
                // Example: for three files the orders become 1, 2, 3, with only the first item
                // marked first and only the third marked last; a single item is marked both.
                var _itemFile = this._Form_FilesForMerge[index];

                _itemFile.Order = (index + 1);

                _itemFile.IsLastElement = (index == this._Form_FilesForMerge.Count - 1);
                _itemFile.IsFirstElement = (index == 0);
            }
        }

        /// <summary>
        /// VRati index v polich na zakalde order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private Int32 Helper_FilesForMerge_Get_Index_ByOrder(Int32 order)
        {
            // Linear search by Order; returns -1 when no item carries that order.
            for (Int32 index = 0; index < this._Form_FilesForMerge.Count; index++)
            {
                if (this._Form_FilesForMerge[index].Order == order)
                    return index;
            }

            return -1;
        }

        #endregion

        #region Items

        /// <summary>
        /// Row shown in the merge list. Order and the first/last flags raise change notifications
        /// because the reindex rewrites them on existing rows, while the file fields and page count
        /// are set once when the row is created.
        /// </summary>
        public class FilesForMerge_Item : ObservableObject
        {
            private Int32 _order;
            public Int32 Order
            {
                get { return _order; }
                set { _order = value; OnPropertyChanged(nameof(Order)); }
            }

            private bool _isLastElement;
            public bool IsLastElement
            {
                get { return _isLastElement; }
                set { _isLastElement = value; OnPropertyChanged(nameof(IsLastElement)); }
            }

            private bool _isFirstElement;
            public bool IsFirstElement
            {
                get { return _isFirstElement; }
                set { _isFirstElement = value; OnPropertyChanged(nameof(IsFirstElement)); }
            }

            public string FileName { get; set; }
            public string FilePath { get; set; }
            public string FileFullFileName { get; set; }
            public int CountPages { get; set; }
        }

        #endregion
    }
}
