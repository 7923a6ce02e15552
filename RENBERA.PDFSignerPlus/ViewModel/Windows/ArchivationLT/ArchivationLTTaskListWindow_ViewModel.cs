/*
 * Backs the window that lists archiving tasks and lets the user create, edit, delete, activate and
 * deactivate them. Each change goes to ArchivationLTTaskListWindowBO and is followed by
 * Refresh_ALTTaskList, which reloads the whole list and restores the selection by task id. Before
 * activating, the task is loaded into a fresh ArchivationLTEditTaskWindow_ViewModel and its
 * folder, timestamp and signing fields are checked; the checkbox is reset if a check fails.
 * Editing opens a modal edit window in read-only mode while files of the task are still
 * processing, and the list reloads only if the task was saved. The code treats a true result from
 * MethodCaller.Call_WithCatchExeption as a failed call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT
{
    internal class ArchivationLTTaskListWindow_ViewModel : ViewModel.New.CustomBaseWindowViewModel
    {
        public ObservableCollection<ALTTaskListItem> ALTTaskList { get; set; }
        private ALTTaskListItem _ALTTaskList_SelectedItem;
        public ALTTaskListItem ALTTaskList_SelectedItem { get { return _ALTTaskList_SelectedItem; } set { _ALTTaskList_SelectedItem = value; OnPropertyChanged(nameof(ALTTaskList_SelectedItem)); } }

        public ICommand Command_SetALTTaskActive_Checked { get; private set; }
        public ICommand Command_SetALTTaskActive_UnChecked { get; private set; }
        public ICommand Command_DeleteALTTask { get; private set; }
        public ICommand Command_CreateNewALTTask { get; private set; }
        public ICommand Command_EditALTTask { get; private set; }
        public ICommand Command_EditALTTaskDoubleClick { get; private set; }
        public ICommand Command_CloseWindow { get; private set; }
        public ICommand Command_WindowLoaded { get; private set; }


        public ArchivationLTTaskListWindow_ViewModel()
        {
            SharedCommandsInit();

            WindowBasicSettings.ShowMaximizeRestore = true;
            WindowBasicSettings.ShowMinimize = true;

            ALTTaskList = new ObservableCollection<ALTTaskListItem>();

            InitCommands();
        }

        private void InitCommands()
        {
            Command_SetALTTaskActive_Checked = new RelayCommand(Command_SetALTTaskActive_Checked_Action);
            Command_SetALTTaskActive_UnChecked = new RelayCommand(Command_SetALTTaskActive_UnChecked_Action);
            Command_DeleteALTTask = new RelayCommand(Command_DeleteALTTask_Action);
            Command_CreateNewALTTask = new RelayCommand(Command_CreateNewALTTask_Action);
            Command_EditALTTask = new RelayCommand(Command_EditALTTask_Action);
            Command_EditALTTaskDoubleClick = new RelayCommand<MouseButtonEventArgs>(Command_EditALTTaskDoubleClick_Action);
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);
            Command_CloseWindow = new RelayCommand<Window>(Command_WindowCloseClick);
        }
        /// <summary>
        /// Runs when a row's active checkbox is checked. The nested load stops the activation if
        /// the task cannot be read. If validation fails, the item's IsActiveALTTask goes back to
        /// false, so the checkbox no longer shows a state that was never stored.
        /// </summary>
        void Command_SetALTTaskActive_Checked_Action()
        {
            if (ALTTaskList_SelectedItem != null)
            {
                var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
                {
                    // The selected item is captured once, so loading, validating and saving all
                    // act on the same task.
                    ALTTaskListItem ataskItem = ALTTaskList_SelectedItem;
                    var windowModel = new ArchivationLTEditTaskWindow_ViewModel();
                    var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
                    {
                        windowModel.LoadTask(ataskItem.ALTTaskId);
                    }, message: $"Nastala chyba během načítání");
                    if (helperCallRes) return;

                    if (!SetALTTaskActive_ValidationBeforeActivation(windowModel)) { ataskItem.IsActiveALTTask.Value = false; return; }
                    ArchivationLTTaskListWindowBO.ATask_SetActive(ataskItem.ALTTaskId, true);
                    Refresh_ALTTaskList();
                });
            }

        }
        /// <summary>
        /// Unlike activation, nothing is validated here. The load only stops the change when the
        /// task cannot be read.
        /// </summary>
        void Command_SetALTTaskActive_UnChecked_Action()
        {
            if (ALTTaskList_SelectedItem != null)
            {
                var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
                {
                    ALTTaskListItem ataskItem = ALTTaskList_SelectedItem;
                    var windowModel = new ArchivationLTEditTaskWindow_ViewModel();
                    var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
                    {
                        windowModel.LoadTask(ataskItem.ALTTaskId);
                    }, message: $"Nastala chyba během načítání");
                    if (helperCallRes) return;

                    ArchivationLTTaskListWindowBO.ATask_SetActive(ataskItem.ALTTaskId, false);
                    Refresh_ALTTaskList();
                });
            }
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows one info dialog
        /// naming the missing value and returns false. The error, input and output folders and a
        /// timestamp selection are always required. The certificate and profile checks apply only
        /// when signing before archiving is enabled. For example, with signing enabled, the store
        /// option chosen and no SHA-256 fingerprint, the user sees only the certificate message,
        /// even if the profile is also empty.
        /// </summary>
        private bool SetALTTaskActive_ValidationBeforeActivation(ArchivationLTEditTaskWindow_ViewModel windowModel)
        {
            if (string.IsNullOrEmpty(windowModel.FormModel_ErrorFolder.Value))
            {
                GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Nevyplněná cesta k chybové složce. ");
                return false;
            }
            if (string.IsNullOrEmpty(windowModel.FormModel_InputFolder.Value))
            {
                GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Nevyplněná cesta k vstupní složce. ");
                return false;
            }
            if (string.IsNullOrEmpty(windowModel.FormModel_OutputFolder.Value))
            {
                GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Nevyplněná cesta k výstupní složce. ");
                return false;
            }
            if (windowModel.FormModel_TSP_SelectedItem.Value == null)
            {
                GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Není vybráno časové razítko. ");
                return false;
            }
            if (windowModel.FormModel_SignBeforeArchivation.Enable.Value == true)
            {
                // Each certificate source is checked only when its option is selected. An empty
                // path therefore does not block a task that uses the store, and vice versa.
                if (windowModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseFromCertStore.Value && string.IsNullOrEmpty(windowModel.FormModel_SignBeforeArchivation.Store_FingerPrint_SHA256.Value))
                {
                    GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Není vybrán certifikát z úložiště. ");
                    return false;
                }
                if (windowModel.FormModel_SignBeforeArchivation.SignBeforeArchivation_UseCertPath.Value && string.IsNullOrEmpty(windowModel.FormModel_SignBeforeArchivation.CertPath.Value))
                {
                    GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Není vybrána cesta k certifikátu.");
                    return false;
                }
                if (windowModel.FormModel_SignBeforeArchivation.Profile_SelectedItem.Value == null)
                {
                    GlobalDialogs.Show_InfoDialog("Ověření", $"Akci nelze aktivovat. Není vybrán podpisový profil.");
                    return false;
                }
            }

            return true;
        }
        void Command_DeleteALTTask_Action()
        {
            // Deletion is refused while any file of the task is still being processed.
            if (ALTTaskList_SelectedItem == null) { return; }
            if (ArchivationLTTaskListWindowBO.AreAnyFilesProcessingNotDone(ALTTaskList_SelectedItem.ALTTaskId))
            {
                GlobalDialogs.Show_InfoDialog($"Akci nelze editovat, archivace některých souborů stále probíhá.");
                return;
            }

            var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
            {
                ArchivationLTTaskListWindowBO.DeleteATask(ALTTaskList_SelectedItem.ALTTaskId);
                // After deletion the old id no longer exists, so the refresh selects the first
                // remaining task.
                Refresh_ALTTaskList();
            });
        }
        void Command_CreateNewALTTask_Action()
        {
            // The new id is used to select the created task. The refresh alone would keep the
            // previous selection.
            var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
            {
                var newId = ArchivationLTTaskListWindowBO.CreateNewATask();
                Refresh_ALTTaskList();
                ALTTaskList_SelectedItem = ALTTaskList.FirstOrDefault(x => x.ALTTaskId == newId);
            });
            // The edit window opens on the newly selected task only when creation and reload did
            // not fail.
            if (!helperCallRes)
            {
                Command_EditALTTask_Action();
            }
        }
        void Command_EditALTTaskDoubleClick_Action(MouseButtonEventArgs args)
        {
            // The source is expected to be a DataGridCell. The column is identified by its current
            // display position, so reordering columns changes which column opens the editor.
            var dataCell = args.Source as System.Windows.Controls.DataGridCell;
            if (dataCell.Column.DisplayIndex != 1) return; //double click nejen na checkbox, ale i na nazev tasku

            Command_EditALTTask_Action();
        }
        void Command_EditALTTask_Action()
        {
            if (ALTTaskList_SelectedItem == null) { return; }

            var TaskId = ALTTaskList_SelectedItem.ALTTaskId;
            // Tasks whose files are still being processed open with ReadonlyMode set. The flag is
            // read once, before the window opens.
            var ReadonlyMode = ArchivationLTTaskListWindowBO.AreAnyFilesProcessingNotDone(ALTTaskList_SelectedItem.ALTTaskId);
            var windowModel = new ArchivationLTEditTaskWindow_ViewModel();
            var window = new ArchivationLTEditTaskWindow(windowModel);
            windowModel.ReadonlyMode.Value = ReadonlyMode;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            Views.WindowHelpers.SetOwners(window, windowModel, OwnerWindow); // https://stackoverflow.com/questions/19312485/how-do-i-get-a-reference-to-a-window-from-viewmodel-in-wpf-mvvm
            var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
            {
                windowModel.LoadTask(TaskId);
            }, message: $"Nastala chyba během načítání");
            // A failed load abandons the edit before the dialog is shown.
            if (helperCallRes) return;

            window.ShowDialog();
            // ShowDialog blocks until the edit window closes. The list is reloaded only when the
            // task was saved, and the current selection is kept by id.
            if (windowModel.ATaskWasSaved)
            {
                Command_WindowLoaded_Action();
            }

        }

        void Command_WindowLoaded_Action()
        {
            var helperCallRes = MethodCaller.Call_WithCatchExeption(() =>
            {
                Refresh_ALTTaskList();
            });
        }

        /// <summary>
        /// The selected id is read from the backing field before Clear, so the selection can be
        /// restored even if clearing the collection changes the bound selection. After reload, the
        /// same task is selected if it still exists, otherwise the first one. An empty result
        /// selects nothing here.
        /// </summary>
        void Refresh_ALTTaskList()
        {
            long? oldSelectedItem = null;
            if (_ALTTaskList_SelectedItem != null) { oldSelectedItem = _ALTTaskList_SelectedItem.ALTTaskId; }
            ALTTaskList.Clear();
            foreach (var item in ArchivationLTTaskListWindowBO.LoadTasks())
            {
                ALTTaskList.Add(item);
            }
            if (ALTTaskList.Count > 0)
            {
                ALTTaskListItem itemToSelect = null;

                if (oldSelectedItem != null)
                {
                    itemToSelect = ALTTaskList.FirstOrDefault(x => x.ALTTaskId == oldSelectedItem.Value);
                }

                ALTTaskList_SelectedItem = itemToSelect ?? ALTTaskList[0];
            }
        }

        /// <summary>
        /// One row of the task grid. IsActiveALTTask is a PropertyModelView, so the activation
        /// handler can set the checkbox back to false through its Value.
        /// </summary>
        public class ALTTaskListItem : ObservableObject
        {
            public long ALTTaskId { get; set; }
            public string Name { get; set; }
            public PropertyModelView<bool> IsActiveALTTask { get; set; } = new PropertyModelView<bool>();
            public bool IsDefault { get; set; }
            public bool AllowDelete { get; set; }
            public bool AllowActiveChange { get; set; }
        }
    }
}
