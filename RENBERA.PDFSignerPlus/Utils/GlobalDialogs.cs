using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Helpers.Messages;

namespace RENBERA.PDFSignerPlus.Utils
{
    public static class GlobalDialogs
    {
        /// <summary>
        /// Hláška uživateli, i z jiného vlákna než UI (zobrazí ji App)
        /// </summary>
        public static void Show_InfoDialog(string message)
        {
            // WeakReferenceMessenger drops the message when no recipient is registered, so nothing
            // is shown before App registers.
            WeakReferenceMessenger.Default.Send(new ShowMessageDialogMessage() { Message = message });
        }

        /// <summary>
        /// Hláška s vlastním titulkem okna
        /// </summary>
        public static void Show_InfoDialog(string title, string message)
        {
            WeakReferenceMessenger.Default.Send(new ShowMessageDialogMessage() { Message = message, Title = title, UseCustomTitle = true });
        }
    }
}
