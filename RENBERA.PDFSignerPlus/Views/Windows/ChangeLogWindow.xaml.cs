/*
 * Code-behind for the change log window. On load it forwards to the view model's load command
 * through CommandHelper, passing the XAML element named document as the argument.
 */
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows
{
    public partial class ChangeLogWindow : WindowBase
    {
        public ChangeLogWindow() : this(null)
        {

        }
        public ChangeLogWindow(object dataContext) : base()
        {
            this.DataContext = dataContext;
            this.InitializeComponent();
        }

        #region Window events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RENBERA.PDFSignerPlus.Utils.Mvvm.CommandHelper.Exec<RENBERA.PDFSignerPlus.ViewModel.Windows.ChangeLogWindow_ViewModel>(DataContext, (T) => T.Command_OnLoadWindow, document);
        }
        #endregion
    }
}
