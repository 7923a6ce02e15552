/*
 * Code-behind for the PAdES profile editing window. It only stores the given view model as
 * DataContext and sends tab selection changes, with their event args, to
 * TabSelectionChangeCommand.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System.Windows.Controls;
using System.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings
{
    /// <summary>
    /// Interaktionslogik für EditPAdESProfileWindow.xaml
    /// </summary>
    public partial class EditPAdESProfileWindow : WindowBase
    {
        /// <summary>
        /// Chains with a null data context, so the window starts without a view model.
        /// </summary>
        public EditPAdESProfileWindow()
            : this(null)
        {

        }

        public EditPAdESProfileWindow(object dataContext)
        {
            // Set first so bindings see it during InitializeComponent.
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void SettingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DataContext.Exec<EditPAdESProfileWindow_ViewModel>(T => T.TabSelectionChangeCommand, e);
        }
    }
}
