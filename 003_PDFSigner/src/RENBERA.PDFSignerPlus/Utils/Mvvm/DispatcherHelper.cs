using System;
using System.Windows;

namespace RENBERA.PDFSignerPlus.Utils.Mvvm
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Spustí akci na UI vlákně (přímo, je-li volána z něj) a počká na ni
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
