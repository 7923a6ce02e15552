/*
 * Hosts the settings window as four child view models for TSP, proxy, logs and licence, each
 * wrapped for binding and created in the constructor. When the window's loaded command fires, it
 * hands OwnerWindow and the main window id to the children and then starts each child's own load
 * or init. Switching tabs changes the help URL used by the shared help command, but only for the
 * General and TSP tabs. Both the local commands and the shared commands from the base class are
 * set up in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Settings;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows
{
    /// <summary>
    /// ViewModel settings okna
    /// </summary>
    class SettingsWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Properties

        /// <summary>
        /// Vybrany index zalzesku
        /// </summary>
        private int _selectedTabIndex;

        /// <summary>
        /// Vybrany index zalzesku
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                _selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Viewmodel pro comboBox formular TSP
        /// </summary>
        public PropertyModelView<TSPSettingsListControl_ViewModel> Form_TSPSettings { get; private set; } = new PropertyModelView<TSPSettingsListControl_ViewModel>();

        /// <summary>
        /// Viewmodel pro comboBox formular Proxy
        /// </summary>
        public PropertyModelView<ProxySettingsControl_ViewModel> Form_ProxySettings { get; private set; } = new PropertyModelView<ProxySettingsControl_ViewModel>();
        /// <summary>
        /// View model for the log settings form; like the other forms it is created in the
        /// constructor and gets its owner window on load.
        /// </summary>
        public PropertyModelView<LogsSettingsControl_ViewModel> Form_LogSettings { get; private set; } = new PropertyModelView<LogsSettingsControl_ViewModel>();

        /// <summary>
        /// Viewmodel for licence settings
        /// </summary>
        public PropertyModelViewMvvM<LicenceSettingsControl_ViewModel> Form_LicenceSettings { get; private set; } = new PropertyModelViewMvvM<LicenceSettingsControl_ViewModel>();

        /// <summary>
        /// THe is of the main window
        /// </summary>
        public Guid PublicAPI_MainWindowId { get; set; }
        #endregion

        #region Commands

        /// <summary>
        /// Event na loaded Window
        /// </summary>
        public ICommand Command_WindowLoaded { get; private set; }

        /// <summary>
        /// TabControl zmena zalzezku
        /// </summary>
        public ICommand Command_TabSelectionChangeCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor settings window
        /// </summary>
        public SettingsWindow_ViewModel() : base()
        {
            // The child view models are created before the commands, so the loaded handler finds
            // them in place when it assigns owners and starts their init.
            this.Form_LogSettings.Value = new LogsSettingsControl_ViewModel();
            this.Form_ProxySettings.Value = new ProxySettingsControl_ViewModel();
            this.Form_TSPSettings.Value = new TSPSettingsListControl_ViewModel();
            this.Form_LicenceSettings.Value = new LicenceSettingsControl_ViewModel();
            Commands_Init();
            this.SharedCommandsInit();
        }

        /// <summary>
        /// Init commands
        /// </summary>
        private void Commands_Init()
        {
            Command_TabSelectionChangeCommand = new RelayCommand<SelectionChangedEventArgs>(this.TabControl_SelectionChanged);
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);
        }
        #endregion

        #region Public API

        /// <summary>
        /// Event na prepinani zalozek
        /// </summary>
        private void TabControl_SelectionChanged(SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from nested selectors such as combo boxes, so only
            // a TabItem as the first added item updates the help URL; an empty AddedItems list is
            // ignored.
            if (e.AddedItems.Count > 0)
            {
                TabItem ti = e.AddedItems[0] as TabItem;
                if (ti != null)
                {
                    this.Helper_Update_UrlHelper(ti.Name);
                }
            }
        }

        /// <summary>
        /// Akce pri opneti okna
        /// </summary>
        private void Command_WindowLoaded_Action()
        {
            // The owner window and the main window id are assigned before the init calls below, so
            // those calls run with these values already set.
            this.Form_TSPSettings.Value.OwnerWindow = this.OwnerWindow;
            this.Form_ProxySettings.Value.OwnerWindow = this.OwnerWindow;
            Form_LicenceSettings.Value.OwnerWindow = this.OwnerWindow;
            Form_LogSettings.Value.OwnerWindow = OwnerWindow;

            this.Form_LicenceSettings.Value.MainWindowTokenId = this.PublicAPI_MainWindowId;

            // The TSP, proxy and licence children load here; the log settings child only gets its
            // owner window in this method.
            this.Form_TSPSettings.Value.InitControll();
            Form_ProxySettings.Value.publicAPI_LoadData();
            Form_LicenceSettings.Value.PublicAPI_Init();
        }

        /// <summary>
        /// Helper pro update windows
        /// </summary>
        /// <param name="tabName"></param>
        private void Helper_Update_UrlHelper(string tabName)
        {
            // Tab names are compared case-insensitively against the TabItem Name; for example a
            // tab named tsp selects the TSP help page, while any other name leaves the current
            // help URL unchanged.
            if (string.Compare(tabName, "General", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-vybrat-profil-obecne/");
            }
            else if (string.Compare(tabName, "TSP", true) == 0)
            {
                Set_UrlHelp("https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner-casove-razitko/");
            }
        }

        #endregion
    }
}
