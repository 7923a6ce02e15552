/*
 * Code-behind for the validated-file detail window. It uses the given view model as DataContext
 * and, whenever the signature selection changes, runs the view model's
 * Command_SignSelectChanged_Click through CommandHelper.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.SignatureValidation;
using RENBERA.PDFSignerPlus.WPFHelpers;
using System.Windows.Controls;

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
            // Set before InitializeComponent so the bindings built from the XAML find the view
            // model.
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void Signatures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No event args are passed, so the command has to read the current selection through
            // its bindings.
            CommandHelper.Exec<ValidatedFileDetailWindow_VM>(DataContext, T => T.Command_SignSelectChanged_Click);
        }
    }
}
