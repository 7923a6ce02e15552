using System;
using System.Windows;
using System.Windows.Threading;

namespace RENBERA.PDFSignerPlus.Utils.Mvvm
{
    public static class DispatcherHelper
    {
        static Dispatcher _uiDispatcher;

        /// <summary>
        /// Zapamatuje dispatcher UI vlákna (volá App.OnStartup)
        /// </summary>
        public static void Initialize()
        {
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Before Initialize runs, this falls back to the dispatcher of Application.Current.
        /// </summary>
        static Dispatcher UIDispatcher => _uiDispatcher ?? Application.Current.Dispatcher;

        /// <summary>
        /// Spustí akci na UI vlákně (přímo, je-li volána z něj) a počká na ni
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            var dispatcher = UIDispatcher;
            // On the UI thread the action runs inline. From another thread the caller blocks until
            // it finishes.
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Spustí akci na UI vlákně (přímo, je-li volána z něj), z jiného vlákna nečeká
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            var dispatcher = UIDispatcher;
            // On the UI thread the action completes before this returns. From another thread it is
            // only queued, so completion order differs.
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
