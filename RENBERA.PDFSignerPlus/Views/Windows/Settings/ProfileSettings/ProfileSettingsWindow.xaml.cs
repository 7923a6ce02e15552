/*
 * Code-behind for the profile list window. Grid double-clicks go to the view model's edit command,
 * and hyperlinks are started as processes. The selected grid row is scrolled into view whenever
 * selection changes. BindingProxy lets XAML reach a value from places that do not inherit the data
 * context.
 */
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace RENBERA.PDFSignerPlus.Views.Windows.Settings.ProfileSettings {
    /// <summary>
    /// Interaction logic for ProfileSettingsWindow.xaml
    /// </summary>
    public partial class ProfileSettingsWindow : WindowBase {

        public ProfileSettingsWindow() : this( dataContext: null ) {
            InitializeComponent();
        }

        public ProfileSettingsWindow( object dataContext ) {
            DataContext = dataContext;
            InitializeComponent();
        }


        /// <summary>
        /// A hard cast, so any data context other than CustomBaseWindowViewModel throws instead of
        /// returning a default id.
        /// </summary>
        private Guid Get_ViewDataTokenId() => ((CustomBaseWindowViewModel)DataContext).MessageTokenId;


        private void DataGridCell_MouseDoubleClick( object sender, MouseButtonEventArgs e ) {
            // The mouse event args become the edit command's parameter.
            CommandHelper.Exec<ProfileSettingsViewModel>( DataContext, T => T.Command_EditProfileDoubleClick, e );
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e ) {
            Process.Start( e.Uri.ToString() );
        }
        /// <summary>
        /// SelectionChanged is a routed event, so nested selectors can raise it too. The
        /// OriginalSource test keeps only the grid's own changes, and a cleared selection (null)
        /// skips scrolling.
        /// </summary>
        private void DataGrid_ListProfileStandard_SelectionChanged( object sender, SelectionChangedEventArgs e ) {
            if( e.OriginalSource is DataGrid dataGrid) {
                if (dataGrid.SelectedItem != null) {
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
            }
        }
    }

    /// <summary>
    /// A Freezable in resources inherits the data context, so Data can carry the view model to
    /// elements outside the visual tree, such as grid columns.
    /// </summary>
    public class BindingProxy : Freezable {
        /// <summary>
        /// Freezable requires this override so that cloning produces the derived type.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return new BindingProxy();
        }

        public object Data {
            get { return GetValue( DataProperty ); }
            set { SetValue( DataProperty, value ); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register( "Data", typeof( object ), typeof( BindingProxy ), new UIPropertyMetadata( null ) );
    }
}
