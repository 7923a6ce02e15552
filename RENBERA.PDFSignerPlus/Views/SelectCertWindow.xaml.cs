/*
 * Code-behind for a certificate selection window that takes any object as its DataContext, assigns
 * it before loading the XAML, and otherwise relies on the activation handling it inherits from
 * WindowBase.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Runtime.InteropServices;
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using System.Windows.Controls.Primitives;

namespace RENBERA.PDFSignerPlus.Views
{
    /// <summary>
    /// Interaction logic for SelectCertWindow.xaml
    /// </summary>
    public partial class SelectCertWindow : WindowBase
    {
        public SelectCertWindow() : this(null)
        {

        }

        System.Guid _tokenId = Guid.NewGuid();
        public SelectCertWindow(object dataContext) : base()
        {
            // Set before InitializeComponent so bindings in the XAML resolve against this object
            // from the start.
            DataContext = dataContext;

            this.InitializeComponent();
        }

    }
}
