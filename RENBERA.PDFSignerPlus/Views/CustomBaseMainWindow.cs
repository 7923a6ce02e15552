/*
 * Declares an empty Window subclass whose constructor adds nothing beyond what Window itself sets
 * up.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views
{
    //https://docs.microsoft.com/en-us/dotnet/framework/wpf/app-development/dialog-boxes-overview
    public class CustomBaseMainWindow : Window
    {
        public CustomBaseMainWindow()
        {

        }
    }
}
