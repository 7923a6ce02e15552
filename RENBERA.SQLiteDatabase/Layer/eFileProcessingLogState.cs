namespace RENBERA.SQLiteDatabase.Layer
{
    /// <summary>
    /// Krok, o kterem je zaznam FileProcessingLog (sloupec State, TINYINT); hodnoty shodne s eFileProcessingState.
    /// Druhe nazvy (Init, Conversion...) pouziva grid logu - jsou to tytez kroky.
    /// </summary>
    public enum eFileProcessingLogState : byte
    {
        /// <summary>
        /// Each value must stay equal to the matching eFileProcessingState member. There is no
        /// member here for New (0), Error (9), Waiting (10) or Canceling (11).
        /// </summary>
        Started = 1,
        ConvertedToPdf = 2,
        SigningDone = 3,
        Validation = 4,
        TSPDone = 5,
        OcspCrlDone = 6,
        TimestampDone = 7,
        Done = 8,
        Canceled = 12,

        /// <summary>
        /// Aliases share the numeric value, so ToString on such a value may return either name.
        /// </summary>
        Init = Started,
        Conversion = ConvertedToPdf,
        SignCMSWithoutProfile = SigningDone,
        Validating = Validation,
        FillTSPFile = TSPDone,
        FillOCSPCRLInfoFile = OcspCrlDone,
        DocumentTSP = TimestampDone,
        Archivation = Done,
        CanceledByUser = Canceled,
    }
}
