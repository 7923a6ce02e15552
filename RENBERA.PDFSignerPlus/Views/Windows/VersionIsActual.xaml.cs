/*
 * Code-behind for a version-status window whose button opens the change log as a modal dialog.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using System.Windows;


namespace RENBERA.PDFSignerPlus.Views.Windows
{
    public partial class VersionIsActual : WindowBase
    {
        public VersionIsActual() : this(null)
        {

        }

        public VersionIsActual(object dataContext) : base()
        {
            this.DataContext = dataContext;

            this.InitializeComponent();
        }

        /// <summary>
        /// Each click creates a fresh view model and window, makes this window the owner and gives
        /// the view model its OwnerWindow. ShowDialog then blocks until the change log window
        /// closes.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeLogWindow_ViewModel changeLogWindow_ViewModel = new ChangeLogWindow_ViewModel();

            ChangeLogWindow changeLogWindow = new ChangeLogWindow(changeLogWindow_ViewModel);

            WindowHelpers.SetOwners(changeLogWindow, changeLogWindow_ViewModel, this);


            changeLogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            changeLogWindow.ShowDialog();



        }
    }
}
