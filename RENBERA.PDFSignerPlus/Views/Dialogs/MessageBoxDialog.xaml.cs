namespace RENBERA.PDFSignerPlus.Views.Dialogs
{
    /// <summary>
    /// Hláška uživateli; DataContext (MessageViewDialog_ModelView) nastavuje App
    /// </summary>
    public partial class MessageBoxDialog : WindowBase
    {
        /// <summary>
        /// There is no dataContext overload here, so DataContext has to be assigned after
        /// construction.
        /// </summary>
        public MessageBoxDialog() : base()
        {
            InitializeComponent();
        }
    }
}
