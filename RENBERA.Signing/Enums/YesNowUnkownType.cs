namespace RENBERA.Signing.Enums
{
    /// <summary>
    /// Result of a detection (e.g. qualified certificate).
    /// </summary>
    public enum YesNowUnkownType
    {
        /// <summary>
        /// Unknown is 0, so an unset field of this type reads as Unknown.
        /// </summary>
        Unknown,
        Yes,
        No,
    }
}
