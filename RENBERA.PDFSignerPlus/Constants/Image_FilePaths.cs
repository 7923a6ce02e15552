namespace RENBERA.PDFSignerPlus.Constants
{
    /// <summary>
    /// Cesty k obrázkům aplikace (resource images/)
    /// </summary>
    public static class Image_FilePaths
    {
        /// <summary>
        /// Prázdný obrázek, když podpis nemá obrázek
        /// </summary>
        public const string Root_NoImage = "pack://application:,,,/RENBERA.PDFSignerPlus;component/images/no_image.png";
    }
}
