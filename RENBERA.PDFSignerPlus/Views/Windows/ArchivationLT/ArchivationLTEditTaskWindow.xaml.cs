/*
 * Code-behind for the task editing window: it sets the data context before building the UI and
 * copies the certificate password into the view model on every change.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT {
    /// <summary>
    /// Interaction logic for ArchivationLTEditTaskWindow.xaml
    /// </summary>
    public partial class ArchivationLTEditTaskWindow : WindowBase {

        public ArchivationLTEditTaskWindow() : this( dataContext: null ) { }

        public ArchivationLTEditTaskWindow( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        /// <summary>
        /// WPF's PasswordBox password cannot be data-bound, so the handler copies the
        /// SecurePassword by hand.
        /// </summary>
        private void CertPass_PasswordChanged( object sender, RoutedEventArgs e ) {
            // Any other data context ignores the change silently.
            if (DataContext is ArchivationLTEditTaskWindow_ViewModel viewModel)
                viewModel.FormModel_SignBeforeArchivation.CertPASS.Value = ((PasswordBox)sender).SecurePassword;
        }

    }
}
