namespace RENBERA.PDFSignerPlus.Classes
{
    /// <summary>
    /// Sdilene nastaveni mezi VM tridami
    /// </summary>
    public static class ShareSettings
    {
        /// <summary>
        /// Static, so one process-wide value that starts false until set.
        /// </summary>
        public static bool AppStartBy_DragAndDrop;
    }
}
