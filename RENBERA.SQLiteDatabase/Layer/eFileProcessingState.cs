namespace RENBERA.SQLiteDatabase.Layer
{
    /// <summary>
    /// Stav zpracovani souboru (sloupec FileProcessing.State/LastDoneState, TINYINT).
    /// Druhe nazvy (FileLoaded, ConvertedToPdfA...) pouziva grid logu - jsou to tytez stavy.
    /// </summary>
    public enum eFileProcessingState : byte
    {
        /// <summary>
        /// New is 0, the default of the type, so a VO built with the parameterless constructor
        /// starts as New.
        /// </summary>
        New = 0,
        Started = 1,
        ConvertedToPdf = 2,
        SigningDone = 3,
        Validation = 4,
        TSPDone = 5,
        OcspCrlDone = 6,
        TimestampDone = 7,
        Done = 8,
        Error = 9,
        Waiting = 10,
        Canceling = 11,
        Canceled = 12,

        /// <summary>
        /// Aliases repeat existing numbers, and Done has two of them. A new member may reuse a
        /// number only if it is meant as another name for the same state.
        /// </summary>
        ArchivationDone = Done,
        FileLoaded = Started,
        ConvertedToPdfA = ConvertedToPdf,
        SignedPAdES_BT = SigningDone,
        Conflict = Validation,
        FilledTSPFile = TSPDone,
        SignedPAdES_LT = OcspCrlDone,
        SignedPAdES_LTA = TimestampDone,
        Archived = Done,
        CanceledByUser = Canceled,
    }
}
