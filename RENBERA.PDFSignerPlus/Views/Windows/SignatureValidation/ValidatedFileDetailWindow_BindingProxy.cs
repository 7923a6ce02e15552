/*
 * Closes the generic BindingProxy over ValidatedFileDetailWindow_VM, giving XAML a non-generic
 * type to declare.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows.SignatureValidation;
using RENBERA.PDFSignerPlus.WPFHelpers;

namespace RENBERA.PDFSignerPlus.Views.Windows.SignatureValidation
{
    public class ValidatedFileDetailWindow_BindingProxy : BindingProxy<ValidatedFileDetailWindow_VM>
    {
    }
}
