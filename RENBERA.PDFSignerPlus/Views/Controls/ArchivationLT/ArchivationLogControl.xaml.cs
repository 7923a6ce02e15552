using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.ArchivationLT;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.Views.Controls.ArchivationLT
{
    /// <summary>
    /// Log archivace (ArchivationLog_ViewModel) v okně ArchivationLTWindow
    /// </summary>
    public partial class ArchivationLogControl : UserControl
    {
        public ArchivationLogControl()
        {
            InitializeComponent();
        }

        private void FileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            CommandHelper.Exec<ArchivationLog_ViewModel>(DataContext, T => T.Command_FilterByFilename);
        }

        private void LogGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CommandHelper.Exec<ArchivationLog_ViewModel>(DataContext, T => T.Command_GridSelectionChange);
        }

        private void LogGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CommandHelper.Exec<ArchivationLog_ViewModel>(DataContext, T => T.Command_LogListItemDoubleClick, e);
        }

        private void LogGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CommandHelper.Exec<ArchivationLog_ViewModel>(DataContext, T => T.Command_Popup_BeforeOpen, sender);
        }
    }
}
