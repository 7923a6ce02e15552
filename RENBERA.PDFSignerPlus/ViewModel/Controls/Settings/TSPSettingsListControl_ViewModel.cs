/*
 * Lists the saved time-stamp (TSP) entries of TSPSettings.Current in a grid and lets the user
 * create, edit or delete them. Refresh_TSPList rebuilds TSPList from the settings and tries to
 * keep the selected entry by Id. The list stays empty until InitControll runs, which the Loaded
 * command triggers. Create and delete change the settings and save them at once, then refresh.
 * Editing opens a modal window and refreshes only when that window reports a save.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.Settings
{
    public class TSPSettingsListControl_ViewModel : CustomBaseViewModel
    {
        /// <summary>
        /// One grid row; Refresh_TSPList always sets AllowDelete to true, and whether deletion is
        /// allowed is checked in Command_Delete_Action.
        /// </summary>
        public class TSPListItem
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public bool AllowDelete { get; set; }
        }

        public ObservableCollection<TSPListItem> TSPList { get; set; }

       /// <summary>
       /// Bound selection wrapper; a null Value means no row is selected, and the delete and edit
       /// actions then do nothing.
       /// </summary>
       public PropertyModelView<TSPListItem> TSPList_SelectedItem { get; set; } = new ();

        public ICommand Command_Delete { get; private set; }
        public ICommand Command_CreateNew { get; private set; }
        public ICommand Command_Edit { get; private set; }
        public ICommand Command_EditDoubleClick { get; private set; }
        public ICommand Command_LoadedWindow { get; private set; }

        public TSPSettingsListControl_ViewModel()
        {
            this.TSPList = new ObservableCollection<TSPListItem>();
            InitCommands();
        }

        public void InitControll()
        {
            Refresh_TSPList();
        }

        private void InitCommands()
        {
            this.Command_Delete = new RelayCommand(Command_Delete_Action);
            this.Command_CreateNew = new RelayCommand(Command_CreateNew_Action);
            this.Command_Edit = new RelayCommand(Command_Edit_Action);
            this.Command_EditDoubleClick = new RelayCommand<MouseButtonEventArgs>(Command_EditDoubleClick_Action);
            // Fills the list when the window has loaded.
            this.Command_LoadedWindow = new RelayCommand(InitControll);
        }

        private void Command_Delete_Action()
        {
            if (TSPList_SelectedItem.Value != null)
            {
                Guid selectedTspId = this.TSPList_SelectedItem.Value.Id;

                // Entries still used elsewhere in the application are refused with a message and
                // stay in the settings.
                if (SettingsManager.CanTSPDelete(selectedTspId) == false)
                {
                    GlobalDialogs.Show_InfoDialog("Časové razítko nelze smazat. Časové razítko je použito v aplikaci.");
                    return;
                }

                // Saves right after deleting, then refreshes; the deleted Id is gone, so the
                // selection falls back to the first row.
                TSPSettings.Current.Delete(selectedTspId);
                TSPSettings.Current.SaveSettings();

                Refresh_TSPList();
            }
        }

        private void Command_CreateNew_Action()
        {
            // Add_NewTSP returns the new entry's Id, which is used after the refresh to select the
            // new row, overriding the selection the refresh kept, before the editor opens on it.
            var newTspId = TSPSettings.Current.Add_NewTSP("Nové časové razítko");
            TSPSettings.Current.SaveSettings();

            Refresh_TSPList();

            this.TSPList_SelectedItem.Value = TSPList.FirstOrDefault(x => x.Id == newTspId);

            Command_Edit_Action();
        }


        private void Command_EditDoubleClick_Action(MouseButtonEventArgs args)
        {
            // Only a double-click on the column currently shown first opens the editor; other
            // columns are ignored.
            if ((args.Source as DataGridCell).Column.DisplayIndex != 0)
            {
                return;
            }

            Command_Edit_Action();
        }

        private void Command_Edit_Action()
        {
            if (TSPList_SelectedItem.Value == null)
            {
                return;
            }

            var tspId = TSPList_SelectedItem.Value.Id;

            // The stored entry is handed to the edit view model, which takes over the save.
            var tspData = TSPSettings.Current.GetTSP(tspId);

            var vm = new EditTSPWindowViewModel();

            vm.Set_From(tspData);

            var view = new EditTSPWindow(vm);

            WindowHelpers.SetOwners(view, vm, OwnerWindow);

            view.ShowDialog();

            // The list is rebuilt only when the editor reports a save, so names changed there show
            // up in the grid.
            if (vm.WasSaved == true)
            {
                Refresh_TSPList();
            }
        }

        /// <summary>
        /// Remembers the selected Id before clearing, because Clear drops the selected row object.
        /// </summary>
        private void Refresh_TSPList()
        {
            Guid? oldSelectedItem = null;

            if (this.TSPList_SelectedItem.Value != null)
            {
                oldSelectedItem = this.TSPList_SelectedItem.Value.Id;
            }


            TSPList.Clear();

            foreach (var tsp in TSPSettings.Current.Get_TSPs())
            {
                var newItem = new TSPListItem()
                {
                    Id = tsp.Item2,
                    Name = tsp.Item1,
                    AllowDelete = true,
                };

                TSPList.Add(newItem);
            }

            // Reselects the row with the remembered Id, or the first row if that Id is gone; when
            // the list is empty, the selection is not touched.
            if (TSPList.Count > 0)
            {
                TSPListItem oldItem = null;
                if (oldSelectedItem != null)
                {
                    oldItem = TSPList.FirstOrDefault(x => x.Id == oldSelectedItem.Value);
                }

                this.TSPList_SelectedItem.Value = (oldItem != null) ? oldItem : TSPList[0];
            }
        }
    }
}
