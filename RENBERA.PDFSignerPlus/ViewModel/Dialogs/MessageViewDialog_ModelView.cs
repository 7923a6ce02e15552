using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Dialogs
{
    /// <summary>
    /// Hláška uživateli (MessageBoxDialog, zobrazuje App)
    /// </summary>
    public class MessageViewDialog_ModelView : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Both texts are wrapped properties so the dialog view binds to their values; the
        /// constructor only sets up shared commands.
        /// </summary>
        public PropertyModelView<string> Title { get; set; } = new PropertyModelView<string>();
        public PropertyModelView<string> Message { get; set; } = new PropertyModelView<string>();

        public MessageViewDialog_ModelView() : base()
        {
            SharedCommandsInit();
        }
    }
}
