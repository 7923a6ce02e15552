/*
 * Code-behind for the ZPMZ profile editor, shaped like the XAdES one. It sets the data context
 * first, forwards tab selection changes to its view model and starts clicked links as processes.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System.Diagnostics;
using System.Windows.Navigation;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings {
    /// <summary>
    /// Interaction logic for EditZPMZProfile_Window.xaml
    /// </summary>
    public partial class EditZPMZProfile_Window : WindowBase {

        public EditZPMZProfile_Window() : this( dataContext: null ) { }

        public EditZPMZProfile_Window( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void SettingTabs_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {
            // The typed helper call targets EditZPMZProfileWindow_ViewModel's
            // TabSelectionChangeCommand and passes the event args through.
            CommandHelper.Exec<EditZPMZProfileWindow_ViewModel>( DataContext, T => T.TabSelectionChangeCommand, e );
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
            // The URI text goes to Process.Start, which launches it outside the window.
            Process.Start( e.Uri.ToString() );
        }

    }
}
