using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Helpers;

namespace RENBERA.PDFSignerPlus.ViewModel.New
{
    /// <summary>
    /// Vnitřní base pro velkou kako-base (CustomBaseViewModel)
    /// </summary>
    public class CustomBaseWindowViewModel : CustomBaseViewModel
    {
        #region Consts

        /// <summary>
        /// Vychozi url pro help
        /// </summary>
        const string CONST_Default_Helper_Url = "https://www.vendor.example/index.php/uzivatelska-prirucka-k-programu-pdfsigner/";

        #endregion

        #region Propertys

        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public WindowBasicSettings WindowBasicSettings
        {
            // Changing a member of the returned object raises no notification. Only replacing the
            // whole object does.
            get => _windowBasicSettings;
            set
            {
                _windowBasicSettings = value;
                // The name literal must match the property name, or bindings to it will not
                // refresh.
                OnPropertyChanged("WindowBasicSettings");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowAppIconClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowMinimizeClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowCloseClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowMaximizeClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowRestoreClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowHelpClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowHeaderMouseLeftDownClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowHeaderMouseLeftUpClick { get; private set; }
        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBar
        /// </summary>
        public ICommand WindowHeaderMouseMove { get; private set; }

        #endregion

        #region Privates

        /// <summary>
        /// URL adresa pro help - Pevne dana do MainWindowu
        /// </summary>
        private string _Url_ForHelp = CONST_Default_Helper_Url;

        /// <summary>
        /// Pridan do verze 2.0.0 - Obsluha TopBAR
        /// </summary>
        private WindowBasicSettings _windowBasicSettings = new WindowBasicSettings();

        #endregion

        #region Construncotr

        /// <summary>
        /// Base construktor
        /// </summary>
        public CustomBaseWindowViewModel() : base()
        {
        }

        #endregion

        #region Commands Action

        /// <summary>
        /// Inicializace sdilenych commandu topbaru - pridan do verze 2.0.0
        /// </summary>
        public void SharedCommandsInit()
        {
            // Derived constructors call this explicitly. WindowHeaderMouseLeftUpClick and
            // WindowHeaderMouseMove are not created here.
            WindowAppIconClick = new RelayCommand(Command_WindowAppIconClick);
            WindowMinimizeClick = new RelayCommand<Window>(Command_WindowMinimizeClick);
            WindowCloseClick = new RelayCommand<Window>(Command_WindowCloseClick);
            WindowMaximizeClick = new RelayCommand<Window>(Command_WindowMaximizeClick);
            WindowRestoreClick = new RelayCommand<Window>(Command_WindowRestoreClick);
            WindowHeaderMouseLeftDownClick = new RelayCommand<Window>(Command_WindowHeaderMouseLeftDownClick);
            WindowHelpClick = new RelayCommand(Command_WindowHelpClick);
        }

        /// <summary>
        /// Drag App window - Pridano do verze 2.0.0
        /// </summary>
        private void Command_WindowHeaderMouseLeftDownClick(Window window)
        {
            // WPF's DragMove throws unless the left mouse button is pressed, so this must stay
            // bound to the left-button-down gesture.
            window.DragMove();
        }

        /// <summary>
        /// Home URL - pridano do verze 2.0.0
        /// </summary>
        private void Command_WindowAppIconClick()
        {
            // This is a fixed address, not affected by Set_UrlHelp.
            OpenUrl.Open("www.product.example/pdf-signer");
        }

        /// <summary>
        /// Help url - pridano do verze 2.0.0
        /// </summary>
        private void Command_WindowHelpClick()
        {
            // Uses the default address until Set_UrlHelp supplies another one.
            OpenUrl.Open(_Url_ForHelp);
        }

        /// <summary>
        /// Minimalizace TopBar - pridano do verze 2.0.0
        /// </summary>
        /// <param name="window"></param>
        private void Command_WindowMinimizeClick(Window window)
        {
            // A null window from the binding makes this a no-op.
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
                //Minimizace hostera
                Window owner = window.Owner;
                // Walks up the Owner chain, minimizing each owner as well. It stops at the first
                // window without an owner.
                while (owner != null)
                {
                    owner.WindowState = WindowState.Minimized;
                    owner = owner.Owner;
                }
            }
        }

        /// <summary>
        /// Maximalizace okna - Pridano do verze 2.0.0
        /// </summary>
        /// <param name="window"></param>
        private void Command_WindowMaximizeClick(Window window)
        {
            if (window != null)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Restore okna - Pridano do verze 2.0.0
        /// </summary>
        /// <param name="window"></param>
        private void Command_WindowRestoreClick(Window window)
        {
            if (window != null)
            {
                window.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Zavreni okna - Pridano do verze 2.0.0
        /// </summary>
        /// <param name="window"></param>
        protected virtual void Command_WindowCloseClick(Window window)
        {
            // Virtual so derived view models can change how closing works. A null window is
            // ignored.
            window?.Close();
        }
        #endregion

        #region Find UserHelp

        /// <summary>
        /// Nastaveni URL pro UserHelpu - Pokud je url nevyplenena - dosatavame default
        /// </summary>
        /// <param name="url"></param>
        public void Set_UrlHelp(string url)
        {
            // Null or empty resets to the default, so help never opens an empty address. A
            // whitespace-only string is stored as given.
            if (string.IsNullOrEmpty(url))
            {
                _Url_ForHelp = CONST_Default_Helper_Url;
                return;
            }

            _Url_ForHelp = url;
        }

        #endregion
    }
}
