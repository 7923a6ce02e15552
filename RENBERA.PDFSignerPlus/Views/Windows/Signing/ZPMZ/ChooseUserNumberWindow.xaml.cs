/*
 * Code-behind for the window that asks for a user number. It uses the given view model as
 * DataContext and puts keyboard focus on the input field once loaded.
 */
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows.Signing.ZPMZ
{
    /// <summary>
    /// Interaktionslogik für ChooseUserNumberWindow.xaml
    /// </summary>
    public partial class ChooseUserNumberWindow : WindowBase
    {
        public ChooseUserNumberWindow()
            : this(null)
        {
            InitializeComponent();
        }

        public ChooseUserNumberWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set on load so the user can start typing the number straight away.
            this.Form_UserNumber.Focus();
        }

    }
}
