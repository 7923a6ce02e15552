namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// Podepisovani souboru jednim typem profilu (PAdES, CAdES, XAdES, ASiC, ABOK, ZPMZ), vola SignFilesWorker
    /// </summary>
    internal interface ISignFiles
    {
        /// <summary>
        /// true = vsechny soubory najednou (SignFiles), false = po jednom (SignFile)
        /// </summary>
        bool IsBatchMode { get; }

        void SignFile(string file);
        void SignFiles(string[] files);
        /// <summary>
        /// Called by the worker after each SignFile, or once after SignFiles, so each written log
        /// covers one unit of work.
        /// </summary>
        void SaveAndFlushLog();
    }
}
