namespace RENBERA.Signing.Sign.Cades
{
    /// <summary>
    /// Úroveň CAdES podpisu (mapuje se na AdESSignatureLevels v CadesSign).
    /// Jména ze starší verze aplikace jsou aliasy: CAdES_T = T, CAdES_T_ES_C = C, CAdES_XL = XLType1, Detached_SigningTime = BES.
    /// </summary>
    public enum CadesType
    {
        /// <summary>
        /// Values are implicit. Inserting a member shifts every later number, and the aliases below
        /// follow their targets.
        /// </summary>
        Unknown,
        BES,
        EPES,
        T,
        C,
        XType1,
        XType2,
        XLType1,
        XLType2,
        BaselineB,
        BaselineT,
        BaselineLT,
        BaselineLTA,
        ExtendedBES,
        ExtendedEPES,
        ExtendedT,
        ExtendedC,
        ExtendedXType1,
        ExtendedXType2,
        ExtendedXLType1,
        ExtendedXLType2,
        A,
        ExtendedA,

        /// <summary>
        /// An alias equals its target, so ToString may return either name.
        /// </summary>
        CAdES_T = T,
        CAdES_T_ES_C = C,
        CAdES_XL = XLType1,
        Detached_SigningTime = BES,
    }
}
