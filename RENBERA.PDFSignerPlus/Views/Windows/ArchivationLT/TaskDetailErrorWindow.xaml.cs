/*
 * Code-behind for a window that stores the supplied data context and then builds the UI from its
 * XAML.
 */
namespace RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT
{
    /// <summary>
    /// Interaction logic for TaskDetailErrorWindow.xaml
    /// </summary>
    public partial class TaskDetailErrorWindow : WindowBase
    {

        public TaskDetailErrorWindow() : this( dataContext: null ) { }

        public TaskDetailErrorWindow( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

    }
}
