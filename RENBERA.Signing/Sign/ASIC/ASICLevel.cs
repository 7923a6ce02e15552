namespace RENBERA.Signing.Sign.ASIC
{
    /// <summary>Úroveň podpisu v ASiC kontejneru (mapuje se na AdESSignatureLevels v ASICSign); Baseline_T/LT jsou aliasy z aplikace.</summary>
    public enum ASICLevel
    {
        /// <summary>
        /// Members mirror AdESSignatureLevels by name. Any new member needs an entry in
        /// ASICSign.Init_ASICLevel so MapByKey can translate it.
        /// </summary>
        aslUnknown,
        aslBES,
        aslEPES,
        aslT,
        aslC,
        aslXType1,
        aslXType2,
        aslXLType1,
        aslXLType2,
        aslBaselineB,
        aslBaselineT,
        aslBaselineLT,
        aslBaselineLTA,
        aslExtendedBES,
        aslExtendedEPES,
        aslExtendedT,
        aslExtendedC,
        aslExtendedXType1,
        aslExtendedXType2,
        aslExtendedXLType1,
        aslExtendedXLType2,
        aslA,
        aslExtendedA,

        /// <summary>
        /// These share values with aslBaselineT and aslBaselineLT, so they map the same way without
        /// entries of their own.
        /// </summary>
        Baseline_T = aslBaselineT,
        Baseline_LT = aslBaselineLT,
    }
}
