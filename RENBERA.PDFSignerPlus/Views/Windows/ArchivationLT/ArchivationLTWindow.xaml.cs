/*
 * Code-behind for a window that assigns the caller's data context before InitializeComponent
 * builds the XAML tree. Elements created there inherit the view model at once; the parameterless
 * form passes null.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT {
    /// <summary>
    /// Interaction logic for ArchivationLTWindow.xaml
    /// </summary>
    public partial class ArchivationLTWindow : WindowBase {

        public ArchivationLTWindow() : this( dataContext: null ) { }

        public ArchivationLTWindow( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

    }
}
