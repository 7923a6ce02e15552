namespace RENBERA.PDFSignerPlus.Helpers.Messages
{
    /// <summary>
    /// Zpráva pro App: zobraz hlášku uživateli (MessageBoxDialog na UI vlákně)
    /// </summary>
    public class ShowMessageDialogMessage
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public bool UseCustomTitle { get; set; }
    }
}
