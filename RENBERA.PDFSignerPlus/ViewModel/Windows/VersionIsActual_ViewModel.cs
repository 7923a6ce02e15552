using System;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows
{
    /// <summary>
    /// Viewmodel pro informaci o aktualni verzi
    /// </summary>
    class VersionIsActual_ViewModel : CustomBaseWindowViewModel
    {
        #region Commands

        /// <summary>
        /// Zavreni okna
        /// </summary>
        public ICommand Command_WindowClose { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// baisc Text
        /// </summary>
        public PropertyModelViewMvvM<string> Form_Text { get; set; } = new PropertyModelViewMvvM<string>();
     
        #endregion
        #region Consutructor

        /// <summary>
        /// Costruktor
        /// </summary>
        public VersionIsActual_ViewModel() : base()
        {
            // Already true by the WindowBasicSettings default. ShowMaximizeRestore stays false, so
            // this window offers no maximize or restore.
            this.WindowBasicSettings.ShowMinimize = true;
            // The base constructor does not create the top-bar commands, so this call is required.
            this.SharedCommandsInit();
            this.InitCommands();
            // Each instance gets its own token, so two open windows of this kind do not share one.
            this.MessageTokenId = Guid.NewGuid();
        }
        #endregion
        #region Public API

        /// <summary>
        /// Public set text
        /// </summary>
        /// <param name="text"></param>
        public void Public_SetText(string text)
        {
            this.Form_Text.Value = text;
        }

        /// <summary>
        /// Poupuziti commandu
        /// </summary>
        private void InitCommands()
        {
            this.Command_WindowClose = new RelayCommand<Window>(Command_WindowClose_Action);
        }

        /// <summary>
        /// Akce po stiskuti
        /// </summary>
        /// <param name="window"></param>
        private void Command_WindowClose_Action(Window window)
        {
            // A null window is ignored. Unlike WindowCloseClick, this close cannot be overridden.
            if (window != null)
            {
                window.Close();
            }
        }

        #endregion

    }
}
