/*
 * Code-behind for the XAdES profile editor. It sets the data context before building the UI,
 * passes tab changes to the view model and opens hyperlinks outside the application. The window
 * keeps no state of its own.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System;
using System.Diagnostics;
using System.Windows.Navigation;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings {
    /// <summary>
    /// Interaction logic for EditXAdESProfile_Window.xaml
    /// </summary>
    public partial class EditXAdESProfile_Window : WindowBase {

        public EditXAdESProfile_Window() : this( dataContext: null ) { }

        public EditXAdESProfile_Window( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void SettingTabs_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e ) {
            // The selection event args go to TabSelectionChangeCommand through CommandHelper,
            // typed against the XAdES view model.
            CommandHelper.Exec<EditXAdESProfileWindow_ViewModel>( DataContext, T => T.TabSelectionChangeCommand, e );
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
            // The link's URI is handed to Process.Start as a string, so the operating system
            // decides what opens it.
            Process.Start( e.Uri.ToString() );
        }

    }
}
