/*
 * Code-behind for the signature position window: it sets the data context, builds the UI and runs
 * the page-changed command when a value changes.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings {
    /// <summary>
    /// Interaction logic for SignPositionWindow.xaml
    /// </summary>
    public partial class SignPositionWindow : WindowBase {

        public SignPositionWindow() : this( dataContext: null ) {
            InitializeComponent();
        }

        public SignPositionWindow( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

        private void ValueChanged( object oldValue, object newValue ) {
            // Both values are ignored, and the command runs without a parameter through
            // CommandHelper.
            CommandHelper.Exec<SignPositionViewModel>( DataContext, T => T.Command_PageChanged );
        }

    }
}
