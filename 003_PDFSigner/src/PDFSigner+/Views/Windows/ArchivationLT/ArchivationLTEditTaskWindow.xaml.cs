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

    }
}
