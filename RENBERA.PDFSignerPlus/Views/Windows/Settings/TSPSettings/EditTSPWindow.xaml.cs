/*
 * Code-behind for the timestamp provider editing window; it only loads its markup and takes the
 * given object as its DataContext.
 */
namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.TSPSettings
{
    /// <summary>
    /// Interaktionslogik für EditTSPWindow.xaml
    /// </summary>
    public partial class EditTSPWindow : WindowBase
    {
        public EditTSPWindow()
            : this(null)
        {
            InitializeComponent();
        }

        public EditTSPWindow(object dataContext)
        {
            // Assigned before the markup loads so bindings resolve at once.
            this.DataContext = dataContext;
            InitializeComponent();
        }

    }
}
