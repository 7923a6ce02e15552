namespace RENBERA.Signing.Sign.Xades
{
    /// <summary>Úroveň XAdES podpisu (mapuje se na AdESSignatureLevels v XAdESSign); Ver_1_3 = xafBES, Ver_1_3_Tsp = xafT (jména z aplikace).</summary>
    public enum eXAdESType
    {
        xafUnknown,
        xafBasic,
        xafBES,
        xafEPES,
        xafT,
        xafC,
        xafX,
        xafXL,
        xafA,
        xafExtendedBES,
        xafExtendedEPES,
        xafExtendedT,
        xafExtendedC,
        xafExtendedX,
        xafExtendedXLong,
        xafExtendedXL,
        xafExtendedA,

        /// <summary>
        /// These aliases share the value of the level they name. Maps and comparisons therefore see
        /// Ver_1_3 as xafBES and Ver_1_3_Tsp as xafT.
        /// </summary>
        Ver_1_3 = xafBES,
        Ver_1_3_Tsp = xafT,
    }

    /// <summary>Druh XAdES podpisu; Detached (jméno z aplikace) = External.</summary>
    public enum eSignKind
    {
        Enveloping,
        Enveloped,
        External,

        /// <summary>
        /// Detached shares External's value, so it resolves through the same map entry to a
        /// detached signature.
        /// </summary>
        Detached = External,
    }

    public enum eCanonizationMethod
    {
        None,
        Canonical,
        CanonicalWithComments,
        CanonicalExclusive,
        CanonicalExclusiveWithComments,
        CanonicalMinimal,
        Canonical_1_1,
        CanonicalWithComments_1_1,
    }
}
