/*
 * Code-behind for the new-profile selector window: it assigns the data context, builds the UI and
 * launches clicked hyperlinks.
 */
using System.Diagnostics;
using System.Windows.Navigation;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings {
    /// <summary>
    /// Interaction logic for NewProfileSelector_Window.xaml
    /// </summary>
    public partial class NewProfileSelector_Window : WindowBase {

        public NewProfileSelector_Window() : this( dataContext: null ) { }

        public NewProfileSelector_Window( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
            // The hyperlink's target is started as a separate process from its URI string.
            Process.Start( e.Uri.ToString() );
        }

    }
}
