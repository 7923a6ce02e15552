/*
 * Code-behind for the CAdES profile editing window. It binds to the view model given as
 * DataContext, routes tab selection changes to TabSelectionChangeCommand, and launches hyperlink
 * targets through Process.Start.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings
{
    /// <summary>
    /// Interaktionslogik für EditCAdESProfile_Window.xaml
    /// </summary>
    public partial class EditCAdESProfile_Window : WindowBase
    {
        public EditCAdESProfile_Window()
            : this(null)
        {

        }

        public EditCAdESProfile_Window(object dataContext)
        {
            // Done before InitializeComponent so bindings find the view model when the markup is
            // loaded.
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void SettingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hands the selection event args to the view model command.
            this.DataContext.Exec<EditCAdESProfileWindow_ViewModel>(T => T.TabSelectionChangeCommand, e);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

    }
}
