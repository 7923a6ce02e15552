using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows.General;
/// <summary>
/// Interaction logic for UniversalProgressWindow.xaml
/// </summary>
public partial class UniversalProgressWindow : Window {

    public UniversalProgressWindow()
    {
        // Loads the XAML markup; named elements stay null until this runs.
        InitializeComponent();
    }

}
