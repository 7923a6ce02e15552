/*
 * Code-behind for the settings window. It binds to the given DataContext and forwards each tab
 * selection change, with its event arguments, to the view model's tab selection command via
 * CommandHelper.
 */
using System.Windows.Controls;
using System.Windows;
using RENBERA.PDFSignerPlus.ViewModel.Windows;

namespace RENBERA.PDFSignerPlus.Views.Windows
{
    public partial class SettingsWindow : WindowBase
    {
        public SettingsWindow() : this(null)
        {

        }

        public SettingsWindow(object dataContext) : base()
        {
            this.DataContext = dataContext;
            this.InitializeComponent();
        }


        #region Window events
        private void SettingTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RENBERA.PDFSignerPlus.Utils.Mvvm.CommandHelper.Exec<SettingsWindow_ViewModel>(this.DataContext, (T) => T.Command_TabSelectionChangeCommand, e);
        }
        #endregion
    }
}
