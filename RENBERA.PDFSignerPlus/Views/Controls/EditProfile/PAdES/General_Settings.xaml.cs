/*
 * WPF user control that loads its XAML layout and then binds it to its own new
 * GeneralSettings_ViewModel.
 */
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views.Controls.EditProfile.PAdES
{
    /// <summary>
    /// Logik für General_Settings.xaml
    /// </summary>
    public partial class GeneralSettings : UserControl
    {
        /// <summary>
        /// constructor of General_Settings
        /// </summary>
        public GeneralSettings()
        {
            InitializeComponent();
            // Each instance gets a fresh view model, which overrides any DataContext inherited
            // from the parent element.
            this.DataContext = new GeneralSettings_ViewModel();
        }

    }
}
