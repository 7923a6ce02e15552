using System;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Dialogs
{
    /// <summary>
    /// Výběr nástroje: sloučit / rozdělit PDF. Dialog se zavře a teprve potom se vyvolá událost (MainViewModel otevře okno nástroje).
    /// </summary>
    public class ChooseToolDialog_ViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Raised only after the chooser window has closed, so a handler that opens another modal
        /// window never stacks it over this one.
        /// </summary>
        public event EventHandler EventSelectedMerge;
        public event EventHandler EventSelectedSplit;

        public ICommand Command_SelectMerge { get; private set; }
        public ICommand Command_SelectSplit { get; private set; }

        public ChooseToolDialog_ViewModel() : base()
        {
            SharedCommandsInit();
            Command_SelectMerge = new RelayCommand<Window>(w => Helper_CloseAndRaise(w, EventSelectedMerge));
            Command_SelectSplit = new RelayCommand<Window>(w => Helper_CloseAndRaise(w, EventSelectedSplit));
        }

        /// <summary>
        /// The window closes before the handler runs. The subscriber shows the tool window with
        /// ShowDialog, which blocks, so raising first would keep the chooser open until the tool
        /// window ends.
        /// </summary>
        private void Helper_CloseAndRaise(Window window, EventHandler handler)
        {
            window?.Close();
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
