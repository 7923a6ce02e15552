using System;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.Utils.Mvvm
{
    public static class CommandHelper
    {
        /// <summary>
        /// Spustí příkaz view modelu z code-behind (událost okna), je-li DataContext typu T a příkaz lze spustit
        /// </summary>
        public static void Exec<T>(this object dataContext, Func<T, ICommand> command, object parameter = null) where T : class
        {
            // Does nothing when the DataContext is another type, the command is null or CanExecute
            // is false.
            if (dataContext is T vm)
            {
                ICommand cmd = command(vm);
                if (cmd != null && cmd.CanExecute(parameter))
                    cmd.Execute(parameter);
            }
        }
    }
}
