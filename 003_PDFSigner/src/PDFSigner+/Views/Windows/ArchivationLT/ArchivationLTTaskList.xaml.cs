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

            if (!viewModel.Command_EditALTTaskDoubleClick.CanExecute( e )) return;

            viewModel.Command_EditALTTaskDoubleClick.Execute( e );
        }
    }
}
