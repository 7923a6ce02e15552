
/*
 * Code-behind for the window where the PAdES signature position is chosen; it loads its markup and
 * uses the given object as DataContext.
 */
namespace RENBERA.PDFSignerPlus.Views.Windows.Signing.PAdES
{
    /// <summary>
    /// Interaktionslogik für ChooseSignaturePositionWindow.xaml
    /// </summary>
    public partial class ChooseSignaturePositionWindow : WindowBase
    {
        public ChooseSignaturePositionWindow()
            : this(null)
        {
            InitializeComponent();
        }

        public ChooseSignaturePositionWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }
    }
}
