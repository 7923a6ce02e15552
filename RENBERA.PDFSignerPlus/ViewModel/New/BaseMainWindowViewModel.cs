using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Enums;

namespace RENBERA.PDFSignerPlus.ViewModel.New
{
    /// <summary>
    /// Base MainWindow view model for logic Main Window 2.0
    /// </summary>
    public class BaseMainWindowViewModel : CustomBaseWindowViewModel
    {
        #region Events

        /// <summary>
        /// Event for header button click
        /// </summary>
        public event EventHandler<ButtonsHeaderEventArgs> EventHeaderButtonClick = (_, __) => { };

        #endregion
        #region Properties

        /// <summary>
        /// Buttons header property dynamic - buttons for show and hide
        /// </summary>
        public bool WH_ShowButton_Signing { get; set; }

        /// <summary>
        /// Buttons header property dynamic - buttons for show and hide
        /// </summary>
        public bool WH_ShowButton_Validation { get; set; }

        /// <summary>
        /// Header Tabs bool for show and hide
        /// </summary>
        public bool WH_ShowTabButtons { get; set; }

        /// <summary>
        /// Header tab index
        /// </summary>
        public PropertyModelViewMvvM<int> WH_TabIndex { get; set; } = new PropertyModelViewMvvM<int>();

        #endregion

        #region Commands

        /// <summary>
        /// Raises the event without changing WH_TabIndex, unlike the tab click commands.
        /// </summary>
        public ICommand WindowHeader_ButtonSigning { get; private set; }

        public ICommand WindowHeader_ButtonValidation { get; private set; }

        /// <summary>
        /// On tab click signing
        /// </summary>
        public ICommand Command_TabSignClick { get; private set; }

        /// <summary>
        /// On tab click Validation
        /// </summary>
        public ICommand Command_TabValidationClick { get; private set; }

        #endregion

        #region Privates

        /// <summary>
        /// Licence manager
        /// </summary>
        private ILicenceManager _licManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor window vm
        /// </summary>
        public BaseMainWindowViewModel() : base()
        {
            // The base constructor creates no top-bar commands, so they stay null unless this call
            // is made.
            SharedCommandsInit();

            InitCommands();
            _licManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();
            ISettingsAppFeatures settingsApp = SimpleInjectorConfiguration.GetInstance<ISettingsAppFeatures>();
            // The WH_ flags are plain auto-properties that raise no change notification, so they
            // only take effect if set here, before the view binds. One feature shows both header
            // buttons together.
            if(settingsApp.HasFeature(eFeatureType.MainHeader_ShowButtons))
            {
                WH_ShowButton_Signing = true;
                WH_ShowButton_Validation = true;
            }
            if (settingsApp.HasFeature(eFeatureType.MainHeader_ShowTabButtons))
            {
                WH_ShowTabButtons = true;
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Init all commands
        /// </summary>
        private void InitCommands()
        {
            WindowHeader_ButtonSigning = new RelayCommand(Command_WindowHeader_ButtonSigning_Click);
            WindowHeader_ButtonValidation = new RelayCommand(Command_WindowHeader_ButtonValidation_Click);
            Command_TabSignClick = new RelayCommand<MouseButtonEventArgs>(Command_TabSignClick_Action);
            Command_TabValidationClick = new RelayCommand<MouseButtonEventArgs>(Command_TabValidationClick_Action);
        }

        /// <summary>
        /// On tab validation
        /// </summary>
        private void Command_TabValidationClick_Action(MouseButtonEventArgs e)
        {
            // Marking the routed mouse event handled stops it from bubbling further up the visual
            // tree.
            e.Handled = true;
            // The index is updated before the event is raised, so handlers already see the new
            // tab.
            Set_WH_Tab(ButtonsHeaderEventArgs.eButtonType.Validation);
            // The event starts with a no-op handler that outside code cannot remove, so Invoke
            // needs no null check.
            EventHeaderButtonClick.Invoke(this, new ButtonsHeaderEventArgs(ButtonsHeaderEventArgs.eButtonType.Validation));
        }

        /// <summary>
        /// On tab sign
        /// </summary>

        private void Command_TabSignClick_Action(MouseButtonEventArgs e)
        {
            e.Handled = true;
            Set_WH_Tab(ButtonsHeaderEventArgs.eButtonType.Signing);
            EventHeaderButtonClick.Invoke(this, new ButtonsHeaderEventArgs(ButtonsHeaderEventArgs.eButtonType.Signing));
        }

        /// <summary>
        /// Unlike the tab click, this leaves WH_TabIndex as it is; selecting the tab is up to the
        /// event handlers.
        /// </summary>
        private void Command_WindowHeader_ButtonSigning_Click()
        {
            EventHeaderButtonClick.Invoke(this, new ButtonsHeaderEventArgs(ButtonsHeaderEventArgs.eButtonType.Signing));
        }

        private void Command_WindowHeader_ButtonValidation_Click()
        {
            EventHeaderButtonClick.Invoke(this, new ButtonsHeaderEventArgs(ButtonsHeaderEventArgs.eButtonType.Validation));
        }

        /// <summary>
        /// Set WH_Tab
        /// </summary>
        /// <param name="tabType"></param>
        public void Set_WH_Tab(ButtonsHeaderEventArgs.eButtonType tabType)
        {
            // Signing maps to tab 0 and Validation to tab 1, so the tab order in the view must
            // match. Any other value leaves the index unchanged.
            if (tabType == ButtonsHeaderEventArgs.eButtonType.Signing)
            {
                WH_TabIndex.Value = 0;
            }
            else if (tabType == ButtonsHeaderEventArgs.eButtonType.Validation)
            {
                WH_TabIndex.Value = 1;
            }
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Buttons event Args for event invoke
        /// </summary>
        public class ButtonsHeaderEventArgs : EventArgs
        {
            #region Constructors
            /// <summary>
            /// Constructor button event args
            /// </summary>
            /// <param name="buttonType"></param>
            public ButtonsHeaderEventArgs(eButtonType buttonType)
            {
                ButtonType = buttonType;
            }
            #endregion
            #region Vars

            /// <summary>
            /// Set only by the constructor.
            /// </summary>
            public eButtonType ButtonType;
            #endregion
            #region Nested Types

            /// <summary>
            /// Tab indexes are mapped explicitly in Set_WH_Tab, so reordering these values does not
            /// move tabs.
            /// </summary>
            public enum eButtonType
            {
                /// <summary>
                /// Button podepsat klick
                /// </summary>
                Signing,
           
                /// <summary>
                /// Button Overit podpisy
                /// </summary>
                Validation
            }

            #endregion
        }

        #endregion

    }

    #region Basic Settings VO

    /// <summary>
    /// Basic settings for header
    /// </summary>
    public class WindowBasicSettings
    {
        #region Properties

        /// <summary>
        /// Show or hide minimize
        /// </summary>
        public bool ShowMinimize { get; set; }

        /// <summary>
        /// Show or hide maximize or restore
        /// </summary>
        public bool ShowMaximizeRestore { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor with default setttings
        /// </summary>
        public WindowBasicSettings()
        {
            // ShowMaximizeRestore keeps its default of false, so maximize and restore are hidden
            // unless a caller enables them.
            ShowMinimize = true;
        }
        #endregion
    }
    #endregion
}
