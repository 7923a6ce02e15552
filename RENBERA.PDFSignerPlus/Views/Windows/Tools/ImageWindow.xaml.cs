/*
 * Code-behind for an image tool window that only sets the supplied DataContext before loading the
 * XAML and inherits its activation behaviour from WindowBase.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RENBERA.PDFSignerPlus.Views.Windows.Tools
{
    /// <summary>
    /// Interaction logic for ImageWindow.xaml
    /// </summary>
    public partial class ImageWindow : WindowBase
    {
        public ImageWindow() : this(null)
        {

        }

        public ImageWindow(object dataContext) : base()
        {
            this.DataContext = dataContext;

            this.InitializeComponent();
        }
    }
}
