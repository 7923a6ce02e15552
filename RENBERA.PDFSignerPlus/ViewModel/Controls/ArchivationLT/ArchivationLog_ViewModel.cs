/*
 * Backs a WPF archivation log view. It holds the grid rows in LogList, the filter values, which
 * context-menu items are visible, and a per-file workflow of processing steps. Loading, row
 * updates and workflow filling are delegated to ArchivationLog_ViewModelBO, which receives this
 * instance, so the filter properties set here are available to it. Commands created in
 * InitCommands drive the view: filter commands change filter properties and then reload, popup
 * commands act on LogList_SelectedItem or on the DataGrid selection, and a selection change
 * refills the workflow. Init fills the archivation-task combo before FilterReset, because
 * FilterReset reads the first entry of every combo source.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Controls.ArchivationLT;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using RENBERA.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.ArchivationLT
{
    /// <summary>
    /// Relies on New.CustomBaseViewModel for SetProperty and OwnerWindow; OwnerWindow becomes the
    /// owner of every dialog opened here.
    /// </summary>
    internal class ArchivationLog_ViewModel : New.CustomBaseViewModel
    {
        /// <summary>
        /// Backing field for LogList. Each LoadData call passes the current collection to the
        /// business object, so a replaced collection is the one that gets filled.
        /// </summary>
        private ObservableCollection<LTLogItem> _logList = new ObservableCollection<LTLogItem>();
        public ObservableCollection<LTLogItem> LogList
        {
            get
            {
                return _logList;
            }
            set
            {
                // SetProperty stores the new collection and raises change notification, so the
                // grid rebinds to it.
                SetProperty(ref _logList, value);
            }
        }

        /// <summary>
        /// The single selected grid row, or null when nothing is selected; every single-row popup
        /// command and the workflow panel read it.
        /// </summary>
        public PropertyModelView<LTLogItem> LogList_SelectedItem { get; set; } = new PropertyModelView<LTLogItem>();
        public PropertyModelView<int> LogList_Count { get; set; } = new PropertyModelView<int>();
        public PropertyModelView<int> LogList_CountTotal { get; set; } = new PropertyModelView<int>();

        /// <summary>
        /// Its Key is compared with LTLogItem.TaskId when filtering by task from the popup.
        /// </summary>
        public PropertyModelView<WpfComboSourceItem<long>> Filter_ArchivationTask_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<long>>();
        public PropertyModelView<DateTime?> Filter_DateFrom { get; set; } = new PropertyModelView<DateTime?>();
        public PropertyModelView<DateTime?> Filter_DateTo { get; set; } = new PropertyModelView<DateTime?>();
        public PropertyModelView<DateTime?> Filter_ValidFrom { get; set; } = new PropertyModelView<DateTime?>();
        public PropertyModelView<DateTime?> Filter_ValidTo { get; set; } = new PropertyModelView<DateTime?>();
        /// <summary>
        /// Works together with Filter_TaskFileSelected: the file id only counts while that flag is
        /// true, and Command_Filter_Action clears the id whenever the flag is false.
        /// </summary>
        public PropertyModelView<long?> Filter_TaskFileId { get; set; } = new PropertyModelView<long?>();
        public PropertyModelView<bool> Filter_TaskFileSelected { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<WpfComboSourceItem<int>> Filter_TaskState_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<int>>();
        public PropertyModelView<bool> Filter_TaskResultOk { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Filter_TaskResultError { get; set; } = new PropertyModelView<bool>();

        /// <summary>
        /// Unlike the two sources below, this one is created inline, so Init_ComboCurrentTaskState
        /// can fill it without any setup in the constructor.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<int>> Filter_CurrentTaskState_SourceData { get; set; } = new ObservableCollection<WpfComboSourceItem<int>>();
        public PropertyModelView<WpfComboSourceItem<int>> Filter_CurrentTaskState_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<int>>();
        public PropertyModelView<bool> Filter_CurrentTaskResultOk { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Filter_CurrentTaskResultError { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<string> Filter_FileName { get; set; } = new PropertyModelView<string>();

        /// <summary>
        /// Created in the constructor; filled from eFileProcessingLogState values, while the
        /// current-state combo uses eFileProcessingState values.
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<int>> Filter_TaskState_SourceData { get; set; }
        public ObservableCollection<WpfComboSourceItem<long>> Filter_ArchivationTask_SourceData { get; set; }

        public PopupVisibility PopupItemsVisibility { get; set; } = new PopupVisibility();

        /// <summary>
        /// Grid mode flags read by SetGridColumnsVisibility; the constructor starts in
        /// group-history mode.
        /// </summary>
        public PropertyModelView<bool> FormModel_GridAllHistory_Enabled { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> FormModel_GridGroupHistory_Enabled { get; set; } = new PropertyModelView<bool>();

        /// <summary>
        /// Column flags written only by SetGridColumnsVisibility, according to the active grid
        /// mode.
        /// </summary>
        public PropertyModelView<bool> Column_DateFromTo_Visibility { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Column_TaskResult_Visibility { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Column_CurrentTaskState_Visibility { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Column_PDFValidToDate_Visibility { get; set; } = new PropertyModelView<bool>();

        /// <summary>
        /// The eight step items for the selected file, cleared and refilled by FillActionWorklow.
        /// </summary>
        public ActionWorkflows ActionWorkflowsItems { get; set; } = new ActionWorkflows();

        /// <summary>
        /// Error text passed to MethodCaller for every failed load or file action in this class.
        /// </summary>
        const string CONST_Message_LoadingFail = "Nastala chyba během načítání";
        /// <summary>
        /// Used only by Command_FilterByFilename_Action to schedule the reload for the file-name
        /// filter.
        /// </summary>
        BasicTaskService _refreshGridService;

        /// <summary>
        /// Set to false while the file-name filter is being set in code, so that
        /// Command_FilterByFilename_Action returns early if it runs during that change.
        /// </summary>
        private bool _enableOnchangeRefresh = true;

        public ArchivationLog_ViewModel()
        {
            // Must exist before any command runs, because the file-name filter command uses it
            // without a null check.
            _refreshGridService = new BasicTaskService(true);

            LogList = new ObservableCollection<LTLogItem>();
            // The two combo sources have to exist before Init_ComboTaskState adds items and before
            // FilterReset indexes them.
            Filter_TaskState_SourceData = new ObservableCollection<WpfComboSourceItem<int>>();
            Filter_ArchivationTask_SourceData = new ObservableCollection<WpfComboSourceItem<long>>();

            // Commands are created before the combos are filled; neither step depends on the
            // other.
            InitCommands();

            Init_ComboTaskState();
            Init_ComboCurrentTaskState();

            // Only group mode is switched on here; SetGridColumnsVisibility is not called until
            // Init, so the column flags keep their defaults until then.
            this.FormModel_GridGroupHistory_Enabled.Value = true;
        }

        private void Init_ComboTaskState()
        {
            // Placeholder with key -1 at index 0; FilterReset selects index 0, so this is the
            // reset state of the combo.
            Filter_TaskState_SourceData.Add(new WpfComboSourceItem<int>(-1, "Vyberte"));

            // Items are added in the order they should appear in the combo; each key is the enum's
            // int value and each label comes from the business object.
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.Init);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.Conversion);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.SignCMSWithoutProfile);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.Validating);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.FillTSPFile);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.FillOCSPCRLInfoFile);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.DocumentTSP);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.Archivation);
            Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState.CanceledByUser);
        }

        private void Init_ComboCurrentTaskState()
        {
            Filter_CurrentTaskState_SourceData.Add(new WpfComboSourceItem<int>(-1, "Vyberte"));

            // Current-state entries follow the same pattern, with the -1 placeholder at index 0
            // and the processing states after it.
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.New);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.FileLoaded);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.ConvertedToPdfA);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.SignedPAdES_BT);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.Conflict);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.FilledTSPFile);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.SignedPAdES_LT);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.SignedPAdES_LTA);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.Archived);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.Error);
            Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState.CanceledByUser);
        }

        public ICommand Command_LogListItemDoubleClick { get; private set; }
        public ICommand Command_WorkflowShowError { get; private set; }

        public ICommand Command_Filter { get; private set; }
        public ICommand Command_FilterByFilename { get; private set; }
        public ICommand Command_FilterReset { get; private set; }

        public ICommand Command_GridModeChange { get; private set; }
        public ICommand Command_GridSelectionChange { get; private set; }

        public ICommand Command_Popup_FilterByATask { get; private set; }
        public ICommand Command_Popup_FilterByState { get; private set; }
        public ICommand Command_Popup_FilterByFile { get; private set; }
        public ICommand Command_Popup_CancelFilterByFile { get; private set; }
        public ICommand Command_Popup_EditAtask { get; private set; }
        public ICommand Command_Popup_CancelFile { get; private set; }
        public ICommand Command_Popup_ErrorDetail { get; private set; }
        public ICommand Command_Popup_BeforeOpen { get; private set; }
        public ICommand Command_Popup_CopyWorkingFile { get; private set; }

        /// <summary>
        /// First-time setup. The task combo is filled before FilterReset because FilterReset reads
        /// Filter_ArchivationTask_SourceData[0]. Columns are then set for the default group mode.
        /// FilterReset does not load rows, so LoadData still has to run.
        /// </summary>
        public void Init()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                ArchivationLog_ViewModelBO.Init_ATaskCombo(this);
                FilterReset();

                SetGridColumnsVisibility();
            });
        }

        /// <summary>
        /// Reloads rows with the current filters; any exception is routed through MethodCaller, as
        /// in Init.
        /// </summary>
        public void Reload()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            });
        }

        /// <summary>
        /// Refills only the archivation-task combo, leaving the rows and the other filters as they
        /// are.
        /// </summary>
        public void RefreshComboboxFilter()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                ArchivationLog_ViewModelBO.Init_ATaskCombo(this);
            });
        }

        private void InitCommands()
        {
            // Two overloads share one name: the grid double-click form uses the selected row, and
            // the workflow form uses the step's FileHistoryId.
            this.Command_LogListItemDoubleClick = new RelayCommand<System.Windows.Input.MouseButtonEventArgs>(Command_LogDetail_Action);
            this.Command_WorkflowShowError = new RelayCommand<ActionWorkflowItem>(Command_LogDetail_Action);

            this.Command_Filter = new RelayCommand(Command_Filter_Action);
            this.Command_FilterByFilename = new RelayCommand(Command_FilterByFilename_Action);
            this.Command_FilterReset = new RelayCommand(Command_FilterReset_Action);

            this.Command_Popup_EditAtask = new RelayCommand(Command_Popup_EditAtask_Action);
            this.Command_Popup_FilterByATask = new RelayCommand(Command_Popup_FilterByATask_Action);
            this.Command_Popup_FilterByState = new RelayCommand(Command_Popup_FilterByState_Action);
            this.Command_Popup_FilterByFile = new RelayCommand(Command_Popup_FilterByFile_Action);
            this.Command_Popup_CancelFilterByFile = new RelayCommand(Command_Popup_CancelFilterByFile_Action);
            // The cancel and before-open commands take the DataGrid itself, because they need its
            // full multi-row SelectedItems rather than the single bound selection.
            this.Command_Popup_CancelFile = new RelayCommand<System.Windows.Controls.DataGrid>(Command_Popup_CancelFile_Action);
            this.Command_Popup_ErrorDetail = new RelayCommand(Command_Popup_ErrorDetail_Action);
            this.Command_Popup_BeforeOpen = new RelayCommand<System.Windows.Controls.DataGrid>(Command_Popup_BeforeOpen_Action);

            this.Command_GridModeChange = new RelayCommand(Command_GridModeChange_Action);
            this.Command_GridSelectionChange = new RelayCommand(Command_GridSelectionChange_Action);

            this.Command_Popup_CopyWorkingFile = new RelayCommand(Command_CopyWorkingFile_Action);
        }

        private void Command_Popup_ErrorDetail_Action()
        {
            Show_ErrorDialog();
        }

        private void Command_LogDetail_Action(System.Windows.Input.MouseButtonEventArgs args)
        {
            Show_ErrorDialog();
        }

        /// <summary>
        /// Opens the error detail for one workflow step. A step without a FileHistoryId, which
        /// includes any step reset by ActionWorkflowItem.Clear, opens nothing.
        /// </summary>
        private void Command_LogDetail_Action(ActionWorkflowItem awfi)
        {
            if (awfi.FileHistoryId.Value.HasValue == false)
            {
                return;
            }

            Show_ErrorDialog(awfi.FileHistoryId.Value.Value);
        }

        /// <summary>
        /// Uses the selected row's Id as the file history id; with no selection, nothing is shown.
        /// </summary>
        private void Show_ErrorDialog()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            Show_ErrorDialog(LogList_SelectedItem.Value.Id.Value);
        }

        /// <summary>
        /// Fetches the full error text for one history record and shows it in a modal window
        /// centred on the owner. A true result from Call_WithCatchExeption ends the method before
        /// any window is built. An empty or whitespace-only error also opens no window.
        /// </summary>
        private void Show_ErrorDialog(long fileHistoryId)
        {
            string fullError = string.Empty;
            if (MethodCaller.Call_WithCatchExeption(() =>
            {
                fullError = ArchivationLog_ViewModelBO.GetFileErrorDetail(fileHistoryId);
            }, true, CONST_Message_LoadingFail))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(fullError))
            {
                return;
            }

            TaskDetailErrorWindow_ViewModel viewModel = new TaskDetailErrorWindow_ViewModel();
            TaskDetailErrorWindow window = new TaskDetailErrorWindow(viewModel);
            Views.WindowHelpers.SetOwners(window, viewModel, this.OwnerWindow);
            // The message is set on the view model before ShowDialog, so the window shows it as
            // soon as it opens.
            viewModel.Message.Value = fullError;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        /// <summary>
        /// Reacts to a change of the file-name filter. It leaves file-specific mode by clearing the
        /// file id and flag, so the name filter is not combined with an old file id.
        /// </summary>
        private void Command_FilterByFilename_Action()
        {
            if (!_enableOnchangeRefresh)
            {
                return;
            }

            Filter_TaskFileSelected.Value = false;
            Filter_TaskFileId.Value = null;

            // The first callback logs a failed refresh. The second runs LoadData on the UI thread
            // through CheckInvokeOnUI, because LogList is bound to the view.
            _refreshGridService.Run<object>((exc) => { LogServiceLT.Get().LogError($"Refresh archivation failed", exc); }, (x, y) => { Utils.Mvvm.DispatcherHelper.CheckInvokeOnUI(LoadData); }, null);
        }

        /// <summary>
        /// Main filter action. If the file-selected flag is off, a leftover file id is dropped
        /// first, so only an active file filter reaches the load.
        /// </summary>
        private void Command_Filter_Action()
        {
            if (Filter_TaskFileSelected.Value == false)
            {
                Filter_TaskFileId.Value = null;
            }

            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Restores the default filters and then reloads; FilterReset alone does not reload.
        /// </summary>
        private void Command_FilterReset_Action()
        {
            FilterReset();

            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Opens the task editor for the selected row's task. LoadTask runs before the window is
        /// shown, and if Call_WithCatchExeption returns true the window is never shown.
        /// </summary>
        private void Command_Popup_EditAtask_Action()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            long taskId = LogList_SelectedItem.Value.TaskId.Value;

            ArchivationLTEditTaskWindow_ViewModel viewModel = new ArchivationLTEditTaskWindow_ViewModel();

            ArchivationLTEditTaskWindow editWindow = new ArchivationLTEditTaskWindow(viewModel);
            Views.WindowHelpers.SetOwners(editWindow, viewModel, this.OwnerWindow);

            editWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            if (MethodCaller.Call_WithCatchExeption(() =>
            {
                viewModel.LoadTask(taskId);
            }, true, CONST_Message_LoadingFail))
            {
                return;
            }

            editWindow.ShowDialog();
        }

        /// <summary>
        /// Narrows the log to the selected row's file. The id, the flag and the file name are set
        /// while _enableOnchangeRefresh is false, so a change-driven file-name refresh does not
        /// clear the id that was just set. The flag is restored before the single explicit reload.
        /// </summary>
        private void Command_Popup_FilterByFile_Action()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            _enableOnchangeRefresh = false;

            Filter_TaskFileId.Value = LogList_SelectedItem.Value.FileProcessingId.Value;
            Filter_TaskFileSelected.Value = true;
            Filter_FileName.Value = LogList_SelectedItem.Value.FileName.Value;

            _enableOnchangeRefresh = true;

            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Leaves file-specific mode and reloads. Filter_FileName keeps its text, so any name
        /// filter still applies.
        /// </summary>
        private void Command_Popup_CancelFilterByFile_Action()
        {
            Filter_TaskFileId.Value = null;
            Filter_TaskFileSelected.Value = false;
            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Selects the combo entry whose Key equals the row's TaskId. If no entry matches,
        /// FirstOrDefault gives null and the task selection becomes empty before the reload.
        /// </summary>
        private void Command_Popup_FilterByATask_Action()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            Filter_ArchivationTask_SelectedItem.Value = Filter_ArchivationTask_SourceData.FirstOrDefault(x => x.Key == LogList_SelectedItem.Value.TaskId.Value);
            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Matches the row's byte State against the int keys of the log-state combo, for example a
        /// row whose State equals (byte)Validating selects the Validating entry. If nothing
        /// matches, the selection becomes null.
        /// </summary>
        private void Command_Popup_FilterByState_Action()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            Filter_TaskState_SelectedItem.Value = Filter_TaskState_SourceData.FirstOrDefault(x => x.Key == LogList_SelectedItem.Value.State.Value);
            MethodCaller.Call_WithCatchExeption(() =>
            {
                LoadData();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Cancels processing for every selected row, not just the bound selection. Rows are
        /// reduced to distinct file ids, so selecting three rows with ids 5, 5 and 7 cancels 5 and
        /// 7 once each. Row states are refreshed afterwards whether or not the cancellation
        /// succeeded.
        /// </summary>
        private void Command_Popup_CancelFile_Action(System.Windows.Controls.DataGrid dataGrid)
        {
            if (dataGrid.SelectedItems.Count == 0)
            {
                return;
            }

            var fileProcessingIds = dataGrid.SelectedItems.Cast<LTLogItem>().Select(x => x.FileProcessingId.Value).Distinct().ToArray();

            Command_Popup_CancelFile_Action_Cancel(fileProcessingIds);

            UpdateSelectedRowsStates(dataGrid);
        }

        /// <summary>
        /// Returns true only when every id was cancelled without an exception. A false from
        /// LTService.CancelFile does not stop the loop, so the remaining ids are still tried and a
        /// single info dialog follows. An exception is logged, reported and gives false.
        /// </summary>
        private bool Command_Popup_CancelFile_Action_Cancel(long[] fileProcessIds)
        {
            try
            {
                bool cancelExc = false;

                // The wait cursor covers only the cancel loop; it is disposed before any dialog
                // opens.
                using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
                {
                    for (int i = 0; i < fileProcessIds.Length; i++)
                    {
                        if (Classes.LTService.LTService.CancelFile(fileProcessIds[i]) == false)
                        {
                            cancelExc = true;
                        }
                    }
                }

                if (cancelExc)
                {
                    GlobalDialogs.Show_InfoDialog($"Právě probíhá archivace. Akci nelze vykonat");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogServiceLT.Get().LogError($"Cancel archivation failed", ex);
                GlobalDialogs.Show_InfoDialog($"Při akci došlo k chybě");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets which context-menu items appear, just before the menu opens, from the grid's
        /// multi-row selection. Clear first resets all items to hidden, then single-row actions are
        /// shown only when exactly one row is selected. The two file-filter items are mutually
        /// exclusive, and Cancel is always shown.
        /// </summary>
        private void Command_Popup_BeforeOpen_Action(System.Windows.Controls.DataGrid dataGrid)
        {
            var selectedOneItem = dataGrid.SelectedItems.Count == 1;

            PopupItemsVisibility.Clear();

            PopupItemsVisibility.Show_EditAtask.Value = selectedOneItem;
            PopupItemsVisibility.Show_ErrorDetail.Value = selectedOneItem;
            PopupItemsVisibility.Show_FilterByATask.Value = selectedOneItem;
            PopupItemsVisibility.Show_FilterByFile.Value = selectedOneItem && Filter_TaskFileSelected.Value == false;
            PopupItemsVisibility.Show_FilterByState.Value = selectedOneItem;
            PopupItemsVisibility.Show_CopyWorkingFile.Value = selectedOneItem;

            PopupItemsVisibility.Show_CancelFilterByFile.Value = selectedOneItem && Filter_TaskFileSelected.Value;
            PopupItemsVisibility.Show_Separator.Value = selectedOneItem && Filter_TaskFileSelected.Value;
            // Cancel stays visible with any selection count because it works on all selected rows;
            // with none selected, Command_Popup_CancelFile_Action returns without doing anything.
            PopupItemsVisibility.Show_CancelFile.Value = true;
        }

        /// <summary>
        /// Copies the selected file's current working copy into a folder the user picks. Stops
        /// silently when there is no selection, when LTService returns no stream, or when the
        /// folder dialog gives no path.
        /// </summary>
        private void Command_CopyWorkingFile_Action()
        {
            if (LogList_SelectedItem.Value == null)
            {
                return;
            }

            long fileProcessingId = LogList_SelectedItem.Value.FileProcessingId.Value;

            (System.IO.Stream file, string fileName) result_CurrentcopyFile = (null, string.Empty);

            if (MethodCaller.Call_WithCatchExeption(() =>
            {
                // The result is a tuple of an open stream and the file name to save it under; a
                // null stream ends the method below.
                result_CurrentcopyFile = Classes.LTService.LTService.Get_CurrentCopyFile_Stream(fileProcessingId);
            }, true, CONST_Message_LoadingFail))
            {
                return;
            }

            if (result_CurrentcopyFile.file == null)
            {
                return;
            }

            string selectedPath = string.Empty;
            // Uses the Windows Forms FolderBrowserDialog; anything other than OK leaves
            // selectedPath empty.
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Vyberte složku pro nakopírování souboru";

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    selectedPath = fbd.SelectedPath;
                }
            }

            if (string.IsNullOrEmpty(selectedPath))
            {
                return;
            }

            MethodCaller.Call_WithCatchExeption(() =>
            {
                string fileSavePath = System.IO.Path.Combine(selectedPath, result_CurrentcopyFile.fileName);
                // FindNotExist_FileName picks a free name, so FileMode.CreateNew, which throws if
                // the file already exists, does not collide with an existing file.
                fileSavePath = FileHelper.FindNotExist_FileName(fileSavePath);

                using (System.IO.FileStream fileStreamCopyFile_FileStreamOut = new System.IO.FileStream(fileSavePath, System.IO.FileMode.CreateNew))
                {
                    StreamHelper.Fast_Copy(result_CurrentcopyFile.file, fileStreamCopyFile_FileStreamOut);
                }

                // The source stream is disposed here, after the copy succeeds.
                result_CurrentcopyFile.file.Dispose();
            }, true, CONST_Message_LoadingFail);
        }

        /// <summary>
        /// Switching grid mode updates the columns first and then reloads through the normal filter
        /// path, including its file-id rule.
        /// </summary>
        private void Command_GridModeChange_Action()
        {
            SetGridColumnsVisibility();
            Command_Filter_Action();
        }

        /// <summary>
        /// Rebuilds the workflow panel for the newly selected row; a null selection just clears it.
        /// </summary>
        private void Command_GridSelectionChange_Action()
        {
            FillActionWorklow(LogList_SelectedItem.Value);
        }

        /// <summary>
        /// Sets column visibility for the active grid mode. The two checks are independent: if both
        /// mode flags were true, group mode would win because it is applied last, and if neither is
        /// true the columns keep their previous values.
        /// </summary>
        private void SetGridColumnsVisibility()
        {
            if (FormModel_GridAllHistory_Enabled.Value)
            {
                Column_DateFromTo_Visibility.Value = true;
                Column_TaskResult_Visibility.Value = true;
                Column_CurrentTaskState_Visibility.Value = true;
                Column_PDFValidToDate_Visibility.Value = false;
            }

            if (FormModel_GridGroupHistory_Enabled.Value)
            {
                Column_DateFromTo_Visibility.Value = false;
                Column_TaskResult_Visibility.Value = false;
                Column_CurrentTaskState_Visibility.Value = false;
                Column_PDFValidToDate_Visibility.Value = true;
            }
        }

        /// <summary>
        /// The grid is used only to skip the work when nothing is selected. The business object
        /// then updates the whole LogList, not only the selected rows.
        /// </summary>
        private void UpdateSelectedRowsStates(System.Windows.Controls.DataGrid dataGrid)
        {
            if (dataGrid.SelectedItems.Count == 0)
            {
                return;
            }

            MethodCaller.Call_WithCatchExeption(() =>
            {
                ArchivationLog_ViewModelBO.UpdateData(this, this.LogList);
            });
        }

        /// <summary>
        /// Applies current-state results to the grid rows by building a dictionary keyed by file
        /// processing id. Rows without a matching id keep their values, and several rows with the
        /// same file id all get the same state. ToDictionary throws if the result contains the same
        /// id twice.
        /// </summary>
        private void UpdateSelectedRowsStates_UpdateLogList((long processingFileId, SQLiteDatabase.Layer.eFileProcessingState state, string stateName)[] result)
        {
            Dictionary<long, (long processingFileId, SQLiteDatabase.Layer.eFileProcessingState state, string stateName)> cache = result.ToDictionary(x => x.processingFileId, x => x);

            foreach (var ltLogItem in LogList)
            {
                if (cache.ContainsKey(ltLogItem.FileProcessingId.Value))
                {
                    var cacheItem = cache[ltLogItem.FileProcessingId.Value];

                    // The enum value is narrowed to byte because CurrState stores the state as a
                    // byte.
                    ltLogItem.CurrState.Value = (byte)cacheItem.state;
                    ltLogItem.CurrStateName.Value = cacheItem.stateName;
                }
            }
        }

        /// <summary>
        /// Restores default filters without loading rows. Both result flags are set to true, the
        /// date and file filters are cleared, and each combo goes back to index 0, which for the
        /// two state combos is the -1 placeholder. Each source needs at least one item, or the
        /// indexing throws.
        /// </summary>
        private void FilterReset()
        {
            Filter_TaskResultError.Value = true;
            Filter_TaskResultOk.Value = true;

            Filter_CurrentTaskResultError.Value = true;
            Filter_CurrentTaskResultOk.Value = true;

            Filter_DateFrom.Value = null;
            Filter_DateTo.Value = null;
            Filter_TaskFileId.Value = null;
            Filter_TaskFileSelected.Value = false;
            // Cleared here and then set again to the placeholder two lines below; the later
            // assignment is the one that counts.
            Filter_TaskState_SelectedItem.Value = null;

            Filter_ArchivationTask_SelectedItem.Value = Filter_ArchivationTask_SourceData[0];
            Filter_TaskState_SelectedItem.Value = Filter_TaskState_SourceData[0];
            Filter_CurrentTaskState_SelectedItem.Value = Filter_CurrentTaskState_SourceData[0];

            Filter_FileName.Value = string.Empty;
        }

        /// <summary>
        /// Single path for loading rows: the business object receives this view model for the
        /// filters and the list to fill.
        /// </summary>
        private void LoadData()
        {
            ArchivationLog_ViewModelBO.LoadData(this, LogList);
        }

        /// <summary>
        /// Clears the workflow first, so a null item or a failed load leaves no steps from the
        /// previously selected file. The history of the row's file processing id is then mapped
        /// onto the step items by the business object.
        /// </summary>
        private void FillActionWorklow(LTLogItem item)
        {
            ActionWorkflowsItems.Clear();
            if (item == null)
            {
                return;
            }

            MethodCaller.Call_WithCatchExeption(() =>
            {
                var historyData = ArchivationLog_ViewModelBO.Get_HistoryData(item.FileProcessingId.Value);
                ArchivationLog_ViewModelBO.SetWorkflows(this, historyData);
            }, true, "Aktualizace workflow selhalo");
        }

        /// <summary>
        /// Adds one log-state combo entry keyed by the enum's int value, with its label from the
        /// business object.
        /// </summary>
        private void Helper_Add_State(SQLiteDatabase.Layer.eFileProcessingLogState state)
        {
            string stateName = ArchivationLog_ViewModelBO.Helper_GetStateName(state);
            Filter_TaskState_SourceData.Add(new WpfComboSourceItem<int>((int)state, stateName));
        }

        /// <summary>
        /// Same as Helper_Add_State, but for the current processing state combo.
        /// </summary>
        private void Helper_Add_State_Current(SQLiteDatabase.Layer.eFileProcessingState state)
        {
            string stateName = ArchivationLog_ViewModelBO.Helper_GetStateName(state);
            Filter_CurrentTaskState_SourceData.Add(new WpfComboSourceItem<int>((int)state, stateName));
        }

        /// <summary>
        /// Visibility flags for the grid's context-menu items, set by
        /// Command_Popup_BeforeOpen_Action each time the menu opens.
        /// </summary>
        public class PopupVisibility : ObservableObject
        {
            public PropertyModelView<bool> Show_FilterByATask { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_FilterByState { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_FilterByFile { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_CancelFilterByFile { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_EditAtask { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_CancelFile { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Show_ErrorDetail { get; set; } = new PropertyModelView<bool>();

            public PropertyModelView<bool> Show_Separator { get; set; } = new PropertyModelView<bool>();

            public PropertyModelView<bool> Show_CopyWorkingFile { get; set; } = new PropertyModelView<bool>();

            /// <summary>
            /// Hides all nine items, so each opening of the menu starts from a known state before
            /// the selection rules are applied.
            /// </summary>
            public void Clear()
            {
                this.Show_CancelFile.Value = false;
                this.Show_CancelFilterByFile.Value = false;
                this.Show_EditAtask.Value = false;
                this.Show_ErrorDetail.Value = false;
                this.Show_FilterByATask.Value = false;
                this.Show_FilterByFile.Value = false;
                this.Show_FilterByState.Value = false;
                this.Show_Separator.Value = false;
                this.Show_CopyWorkingFile.Value = false;
            }
        }

        /// <summary>
        /// One grid row. State, StateName and Sucessfull describe the logged history entry, and the
        /// Curr fields describe the file's processing state now; Id is the history id used for
        /// error details.
        /// </summary>
        public class LTLogItem : ObservableObject
        {
            public PropertyModelView<long> Id { get; set; } = new PropertyModelView<long>();
            public PropertyModelView<long> TaskId { get; set; } = new PropertyModelView<long>();
            public PropertyModelView<string> TaskName { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<DateTime> Created { get; set; } = new PropertyModelView<DateTime>();
            public PropertyModelView<long> FileProcessingId { get; set; } = new PropertyModelView<long>();
            public PropertyModelView<string> FileName { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<string> FileNameTooltip { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<long> FileSize { get; set; } = new PropertyModelView<long>();

            /// <summary>
            /// Stores the log-state enum as a byte and is compared with the int keys of the
            /// log-state combo.
            /// </summary>
            public PropertyModelView<byte> State { get; set; } = new PropertyModelView<byte>();
            public PropertyModelView<string> StateName { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<bool> Sucessfull { get; set; } = new PropertyModelView<bool>();

            public PropertyModelView<byte> CurrState { get; set; } = new PropertyModelView<byte>();
            public PropertyModelView<string> CurrStateName { get; set; } = new PropertyModelView<string>();
            public PropertyModelView<bool> CurrSucessfull { get; set; } = new PropertyModelView<bool>();

            public PropertyModelView<string> ShortError { get; set; } = new PropertyModelView<string>();

            public PropertyModelView<string> CreatedString { get; set; } = new PropertyModelView<string>();

            public PropertyModelView<string> PdfValidToDate { get; set; } = new PropertyModelView<string>();

            /// <summary>
            /// Formats FileSize in decimal units through ConvertFileSizeToWithUnit.
            /// </summary>
            public string FileSizeString
            {
                get
                {
                    return ConvertFileSizeToWithUnit(this.FileSize.Value);
                }
            }

            public bool NotSucessfull
            {
                get
                {
                    return Sucessfull.Value == false;
                }
            }

            public bool NotCurrSucessfull
            {
                get
                {
                    return CurrSucessfull.Value == false;
                }
            }

            /// <summary>
            /// Shows the short error for a failed entry and "OK" otherwise.
            /// </summary>
            public string ResultText
            {
                get
                {
                    if (this.Sucessfull.Value == false)
                    {
                        return ShortError.Value;
                    }

                    return "OK";
                }
            }

            /// <summary>
            /// Copies every stored field from another item into this instance, so the existing row
            /// object is updated in place; the computed properties follow from the copied values.
            /// </summary>
            public void Update(LTLogItem data)
            {
                this.Created.Value = data.Created.Value;
                this.CreatedString.Value = data.CreatedString.Value;
                this.CurrState.Value = data.CurrState.Value;
                this.CurrStateName.Value = data.CurrStateName.Value;
                this.CurrSucessfull.Value = data.CurrSucessfull.Value;
                this.FileName.Value = data.FileName.Value;
                this.FileNameTooltip.Value = data.FileNameTooltip.Value;
                this.FileProcessingId.Value = data.FileProcessingId.Value;
                this.FileSize.Value = data.FileSize.Value;
                this.Id.Value = data.Id.Value;
                this.PdfValidToDate.Value = data.PdfValidToDate.Value;
                this.ShortError.Value = data.ShortError.Value;
                this.State.Value = data.State.Value;
                this.StateName.Value = data.StateName.Value;
                this.Sucessfull.Value = data.Sucessfull.Value;
                this.TaskId.Value = data.TaskId.Value;
                this.TaskName.Value = data.TaskName.Value;
            }

            /// <summary>
            /// Uses powers of 1000, not 1024, with one decimal place in the current culture. For
            /// example, 1,500,000 bytes gives 1.5 MB, 999 gives "999 B", and exactly 1000 gives 1.0
            /// KB.
            /// </summary>
            private string ConvertFileSizeToWithUnit(long size)
            {
                if (size >= 1000000000)
                {
                    double val = (size / 1000000000.0);
                    return $"{val:F1} GB";
                }
                else if (size >= 1000000)
                {
                    double val = (size / 1000000.0);
                    return $"{val:F1} MB";
                }
                else if (size >= 1000)
                {
                    double val = (size / 1000.0);
                    return $"{val:F1} KB";
                }
                else
                {
                    return $"{size} B";
                }
            }
        }

        /// <summary>
        /// The eight processing steps shown for the selected file, each with its own state, colour,
        /// time and history id.
        /// </summary>
        public class ActionWorkflows
        {
            public ActionWorkflowItem LoadPdf { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem ConversionToPdf { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem SignFile { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem Validation { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem FillTSPFile { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem FillOCSPCRLFile { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem DocumentTSP { get; set; } = new ActionWorkflowItem();
            public ActionWorkflowItem DonePdf { get; set; } = new ActionWorkflowItem();

            /// <summary>
            /// Resets all eight steps to None, with no time and no history id.
            /// </summary>
            public void Clear()
            {
                this.LoadPdf.Clear();
                this.ConversionToPdf.Clear();
                this.SignFile.Clear();
                this.DonePdf.Clear();
                this.FillOCSPCRLFile.Clear();
                this.FillTSPFile.Clear();
                this.DocumentTSP.Clear();
                this.Validation.Clear();
            }

        }

        /// <summary>
        /// One workflow step, whose colour follows its state. Use SetState to change the state,
        /// because writing State.Value directly does not update StateColor.
        /// </summary>
        public class ActionWorkflowItem : ObservableObject
        {
            /// <summary>
            /// Byte-backed so the value can be stored in the byte State property; None is the
            /// default value of a new item.
            /// </summary>
            public enum eState : byte
            {
                None = 0,
                Skip = 1,
                Ok = 2,
                Error = 3,
                Next = 4
            }

            public PropertyModelView<byte> State { get; set; } = new PropertyModelView<byte>();
            public PropertyModelView<Brush> StateColor { get; set; } = new PropertyModelView<Brush>();

            public PropertyModelView<string> DateTimeDone { get; set; } = new PropertyModelView<string>();

            public PropertyModelView<long?> FileHistoryId { get; set; } = new PropertyModelView<long?>();

            /// <summary>
            /// A new item's State is 0 (None), so this call gives it a transparent colour.
            /// </summary>
            public ActionWorkflowItem()
            {
                SetColor();
            }

            /// <summary>
            /// Stores the state and recomputes the colour in one step, which keeps State and
            /// StateColor in sync.
            /// </summary>
            public void SetState(eState state)
            {
                this.State.Value = (byte)state;
                SetColor();
            }

            /// <summary>
            /// After Clear, FileHistoryId is null, so clicking this step does not open an error
            /// dialog.
            /// </summary>
            public void Clear()
            {
                this.SetState(eState.None);
                this.DateTimeDone.Value = string.Empty;
                this.FileHistoryId.Value = null;
            }

            /// <summary>
            /// Maps each state to a brush: Ok is light green, Next is orange, Error is light coral,
            /// Skip is white smoke, and None or any other value is transparent.
            /// </summary>
            private void SetColor()
            {
                this.StateColor.Value = System.Windows.Media.Brushes.Transparent;

                if (State.Value == (byte)eState.Ok)
                {
                    this.StateColor.Value = System.Windows.Media.Brushes.LightGreen;
                }

                if (State.Value == (byte)eState.Next)
                {
                    this.StateColor.Value = System.Windows.Media.Brushes.Orange;
                }

                if (State.Value == (byte)eState.Error)
                {
                    this.StateColor.Value = System.Windows.Media.Brushes.LightCoral;
                }

                if (State.Value == (byte)eState.Skip)
                {
                    this.StateColor.Value = System.Windows.Media.Brushes.WhiteSmoke;
                }
            }
        }
    }
}
