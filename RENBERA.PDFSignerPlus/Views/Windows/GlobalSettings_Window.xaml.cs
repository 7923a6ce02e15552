/*
 * Code-behind for a settings window that derives directly from Window, so unlike the WindowBase
 * windows it gets no restore-on-activation handling.
 */
using System.Windows;


namespace RENBERA.PDFSignerPlus.Views.Windows
{
    public partial class GlobalSettings_Window : Window
    {
        public GlobalSettings_Window() : this(null)
        {

        }

        public GlobalSettings_Window(object dataContext) : base()
        {
            this.DataContext = dataContext;

            this.InitializeComponent();
        }
    }
}
