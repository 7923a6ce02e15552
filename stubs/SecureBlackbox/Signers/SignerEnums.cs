// Stand-in for SecureBlackbox (not available here): the new-API enums the signers use (values as the callers name them).
namespace nsoftware.SecureBlackbox
{
    public enum AdESSignatureLevels
    {
        aslUnknown, aslBES, aslEPES, aslT, aslC, aslXType1, aslXType2, aslXLType1, aslXLType2, aslBaselineB, aslBaselineT,
        aslBaselineLT, aslBaselineLTA, aslExtendedBES, aslExtendedEPES, aslExtendedT, aslExtendedC, aslExtendedXType1,
        aslExtendedXType2, aslExtendedXLType1, aslExtendedXLType2, aslA, aslExtendedA,
        xalUnknown, xalBES, xalEPES, xalT, xalC, xalX, xalXL, xalA, xalExtendedBES, xalExtendedEPES, xalExtendedT,
        xalExtendedC, xalExtendedX, xalExtendedXLong, xalExtendedXL, xalExtendedA, xalBasic
    }

    public enum ASiCSignatureTypes { sttUnknown, sttCAdES, sttXAdES }

    public enum ASiCSignerRevocationChecks { crcNone }

    public enum CAdESSignerRevocationChecks { crcNone }

    public enum XMLCanonicalizationMethods
    {
        xcmNone, xcmCanonical, xcmCanonicalWithComments, xcmCanonicalExclusive, xcmCanonicalExclusiveWithComments,
        xcmCanonicalMinimal, xcmCanonical_1_1, xcmCanonicalWithComments_1_1
    }

    public enum XMLSignatureTypes { xmlSignatureDetached, xmlSignatureEnveloping, xmlSignatureEnveloped }

    public enum XAdESVersions { xadesVersion141 }

    public enum XAdESSignerDataTypes { xAdESDataXMLData }

    public enum MessageTimestamperTimestampFormats { tfTimestampsOnly }
}
