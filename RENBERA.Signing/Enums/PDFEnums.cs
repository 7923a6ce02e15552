namespace RENBERA.Signing.Enums.PDFSign
{
    /// <summary>
    /// Zda lze do PDF doplnit revokační data (OCSP/CRL).
    /// </summary>
    public enum CanFillOcspCRL
    {
        /// <summary>
        /// Eligible only when every signature is covered by a timestamp and the newest timestamp is
        /// at least the minimum distance old (see PDFSign.CanFillRevocationData).
        /// </summary>
        Eligible,
        NotEligible_MissingTSP,
        NotEligible_TooEarly,
    }
}

namespace RENBERA.Signing.Enums.PDFVerifier
{
    /// <summary>
    /// Důvody neplatnosti řetězce certifikátů.
    /// </summary>
    public enum ChainValidationReasons
    {
        RevokedCert_Clr,
        RevokedCert_Ocsp,
        UntrustedRoot,
        NotTimeValid,
        InvalidSignature,
        RevocationUnknown,
        Other,
    }
}
