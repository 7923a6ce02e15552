using RENBERA.PDFSignerPlus.View.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Windows.SignatureValidation;
using RENBERA.PDFSignerPlus.WPFHelpers;

namespace RENBERA.PDFSignerPlus.Views.Windows.SignatureValidation
{
    /// <summary>
    /// Interaktionslogik für ValidatedFileDetailWindow.xaml
    /// </summary>
    public partial class ValidatedFileDetailWindow : WindowBase
    {
        public ValidatedFileDetailWindow()
            : this(null)
        {

        }

        public ValidatedFileDetailWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }
    }
}
