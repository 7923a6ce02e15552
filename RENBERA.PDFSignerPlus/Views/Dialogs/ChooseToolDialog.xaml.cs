/*
 * Code-behind for a dialog that sets the caller's data context, then builds its XAML-defined UI.
 */
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Dialogs {
    public partial class ChooseToolDialog : WindowBase {

        public ChooseToolDialog() : this( dataContext: null ) { }

        public ChooseToolDialog( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }

    }
}
