/*
 * Code-behind for the ASIC profile editing window. The view model passed in becomes the
 * DataContext, tab selection changes go to its TabSelectionChangeCommand, and hyperlink clicks
 * open the target URI with Process.Start.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows;
using RENBERA.PDFSignerPlus.Utils.Mvvm;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings
{
    /// <summary>
    /// Interaktionslogik für EditASICProfileWindow.xaml
    /// </summary>
    public partial class EditASICProfile_Window : WindowBase
    {
        public EditASICProfile_Window()
            : this(null)
        {

        }

        public EditASICProfile_Window(object dataContext)
        {
            // Assigned ahead of InitializeComponent so the XAML bindings resolve against this view
            // model as they are built.
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void SettingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Forwards the raw event args together with the command selector.
            this.DataContext.Exec<EditASICProfileWindow_ViewModel>(T => T.TabSelectionChangeCommand, e);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

    }
}
