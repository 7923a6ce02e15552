using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.SignatureValidation;
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views.Controls.SignatureValidation
{
    /// <summary>
    /// Ověření podpisů (SignatureValidation_ViewModel) se seznamem ověřených souborů a záložkou CAdES
    /// </summary>
    public partial class SignatureValidationControl : UserControl
    {
        public SignatureValidationControl()
        {
            InitializeComponent();
        }

        private void CadesSignatures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CommandHelper.Exec<ValidationControl_Cades_ViewModel>(((FrameworkElement)sender).DataContext, T => T.Command_ListInfo_Changed);
        }
    }
}
