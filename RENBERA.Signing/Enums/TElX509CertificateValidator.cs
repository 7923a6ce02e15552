using System;

namespace RENBERA.Signing.Enums
{
    /// <summary>
    /// RENBERA mirror of the SecureBlackbox certificate validator enums.
    /// </summary>
    public static class TElX509CertificateValidator
    {
        /// <summary>
        /// Bits of the validator's reason (same values as SecureBlackbox).
        /// </summary>
        [Flags]
        public enum ValidationReasons
        {
            /// <summary>
            /// These are flags, so several reasons can be set at once, e.g. Expired | UnknownCA =
            /// 0x0028. Values must stay equal to the library's so casts between the two hold.
            /// </summary>
            BadData = 0x0001,
            Revoked = 0x0002,
            NotYetValid = 0x0004,
            Expired = 0x0008,
            InvalidSignature = 0x0010,
            UnknownCA = 0x0020,
            CAUnauthorized = 0x0040,
            CRLNotVerified = 0x0080,
            OCSPNotVerified = 0x0100,
        }
    }
}
