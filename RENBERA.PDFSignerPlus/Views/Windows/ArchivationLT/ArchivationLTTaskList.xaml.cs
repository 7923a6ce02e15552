/*
 * Code-behind for the task list window. It passes double-clicks on grid cells and clicks on each
 * row's active checkbox to view model commands. Each handler does nothing unless the data context
 * is the task list view model.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT {
    /// <summary>
    /// Interaction logic for ArchivationLTTaskList.xaml
    /// </summary>
    public partial class ArchivationLTTaskList : WindowBase {

        public ArchivationLTTaskList() : this( dataContext: null ) { }

        public ArchivationLTTaskList( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void DataGridCell_MouseDoubleClick( object sender, MouseButtonEventArgs e ) {
            if (DataContext is not ArchivationLTTaskListWindow_ViewModel viewModel) return;

            // The mouse event args are the command parameter; when CanExecute declines them, the
            // double-click is dropped.
            if (!viewModel.Command_EditALTTaskDoubleClick.CanExecute( e )) return;

            viewModel.Command_EditALTTaskDoubleClick.Execute( e );
        }

        private void CheckBoxActive_Click( object sender, RoutedEventArgs e ) {
            if (DataContext is not ArchivationLTTaskListWindow_ViewModel viewModel) return;

            // úloha řádku se zaškrtávátkem, ne jen vybraný řádek
            var checkBox = (CheckBox)sender;
            // Both commands get a null parameter, so this selected item is the only row
            // information they receive. It has to be set before the command runs.
            viewModel.ALTTaskList_SelectedItem = (ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem)checkBox.DataContext;
            // IsChecked is a nullable bool, so an indeterminate null state takes the unchecked
            // command.
            var command = checkBox.IsChecked == true ? viewModel.Command_SetALTTaskActive_Checked : viewModel.Command_SetALTTaskActive_UnChecked;
            if (command.CanExecute( null )) command.Execute( null );
        }
    }
}
