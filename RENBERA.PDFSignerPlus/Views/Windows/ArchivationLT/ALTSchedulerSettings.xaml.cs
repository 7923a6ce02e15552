/*
 * Code-behind for a window that only stores the given data context and then builds the UI declared
 * in its XAML.
 */
namespace RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT {
    /// <summary>
    /// Interaction logic for ALTSchedulerSettings.xaml
    /// </summary>
    public partial class ALTSchedulerSettings : WindowBase {

        /// <summary>
        /// Chains with a null context, so the window still builds without a view model.
        /// </summary>
        public ALTSchedulerSettings() : this( dataContext: null ) { }

        public ALTSchedulerSettings( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

    }
}
