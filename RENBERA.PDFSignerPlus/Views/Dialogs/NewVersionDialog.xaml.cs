namespace RENBERA.PDFSignerPlus.Views.Dialogs
{
    /// <summary>
    /// Nabídka nové verze (NewVersionDialog_ViewModel)
    /// </summary>
    public partial class NewVersionDialog : WindowBase
    {
        public NewVersionDialog() : this(null)
        {
        }

        public NewVersionDialog(object dataContext) : base()
        {
            // DataContext is set before InitializeComponent, so the XAML bindings have their
            // source from the start.
            DataContext = dataContext;
            InitializeComponent();
        }
    }
}
