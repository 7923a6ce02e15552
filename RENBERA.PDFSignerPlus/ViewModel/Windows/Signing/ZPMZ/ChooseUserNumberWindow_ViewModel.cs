/*
 * A dialog for entering a user number, pre-filled with "/" followed by the current year. The
 * Choose command copies the entered value, sets PublicAPI_WasChoosed and closes the window. After
 * the window closes, the caller checks that flag and reads the value through
 * PublicAPI_GetUserNumber.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Input;
using RENBERA.PDFSignerPlus.ViewModel.New;
using CommunityToolkit.Mvvm.Messaging;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Signing.ZPMZ
{
    public class ChooseUserNumberWindow_ViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Set only by Command_Choose_Action, so it stays null if the window closes any other way.
        /// </summary>
        private string _SelectedNumber;
        private IMessenger _messenger = WeakReferenceMessenger.Default;

        public bool PublicAPI_WasChoosed { get; private set; }
        
        public ICommand Command_OnLoadWindow { get; private set; }
        public ICommand Command_UnloadWindow { get; private set; }
        public ICommand Command_WindowClose { get; private set; }
        public ICommand Command_Choose { get; private set; }

        public PropertyModelView<string> Form_UserNumber { get; set; } = new PropertyModelView<string>();
        

        // METODY
        public ChooseUserNumberWindow_ViewModel() : base()
        {
            this.SharedCommandsInit();
            this.InitCommands();
            this.PublicAPI_WasChoosed = false;
            // Only the year suffix is pre-filled, and the user types the number in front of it.
            Form_UserNumber.Value = "/" + DateTime.Now.Year.ToString();
        }

        /// <summary>
        /// Returns the value captured when Choose was pressed, not the current text in the field.
        /// </summary>
        public string PublicAPI_GetUserNumber()
        {
            return _SelectedNumber;
        }

        private void InitCommands()
        {
            this.Command_OnLoadWindow = new RelayCommand<Window>(Command_OnLoadWindow_Action);
            this.Command_WindowClose = new RelayCommand<Window>(Command_WindowClose_Action);
            this.Command_Choose = new RelayCommand<Window>(Command_Choose_Action);
            this.Command_UnloadWindow = new RelayCommand(Command_UnloadWindow_Action);
        }

        private void Command_OnLoadWindow_Action(Window window)
        {
        }

        private void Command_UnloadWindow_Action()
        {
        }

        /// <summary>
        /// Closes the window passed as the command parameter and ignores null.
        /// </summary>
        protected override void Command_WindowCloseClick(Window window)
        {
            if (window != null)
            {
                window.Close();
            }
        }

        private void Command_WindowClose_Action(Window window)
        {
        }

        private void Command_Choose_Action(Window window)
        {
            // The value is captured before the window closes, so later edits to Form_UserNumber do
            // not change the returned number.
            _SelectedNumber = Form_UserNumber.Value;
            this.PublicAPI_WasChoosed = true;
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
