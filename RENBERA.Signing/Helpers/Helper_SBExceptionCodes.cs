using System;
using SBBaseClasses;

namespace RENBERA.Signing.Helpers
{
    /// <summary>
    /// Readable texts for SecureBlackbox error codes.
    /// </summary>
    public static class Helper_SBExceptionCodes
    {
        /// <summary>
        /// Library error codes are compared exactly. Any code not listed gets the generic message.
        /// </summary>
        public const int TSPError = 0x0001B001;
        public const int OCSPError = 0x0001F001;
        public const int CRLError = 0x0001F101;

        /// <summary>
        /// The null-conditional gives null for a null exception, which never equals a code, so
        /// these checks return false.
        /// </summary>
        public static bool IsTSPError(ESecureBlackboxError ex) => ex?.ErrorCode == TSPError;

        public static bool IsOCSPError(ESecureBlackboxError ex) => ex?.ErrorCode == OCSPError;

        public static bool IsCRLError(ESecureBlackboxError ex) => ex?.ErrorCode == CRLError;

        /// <summary>
        /// Wraps the error in an exception whose message says what failed.
        /// </summary>
        /// <param name="addRestartAdvice">Add advice to restart the application.</param>
        /// <param name="UnwrapCode">Add the error code to the message.</param>
        public static Exception GetWrappedErrorMessageByErrorCode(this ESecureBlackboxError ex, bool addRestartAdvice = false, bool UnwrapCode = false)
        {
            string text;
            if (IsTSPError(ex))
                text = "Chyba při získání časového razítka";
            else if (IsOCSPError(ex))
                text = "Chyba při získání odpovědi OCSP";
            else if (IsCRLError(ex))
                text = "Chyba při získání CRL";
            else
                text = "Chyba knihovny SecureBlackbox";

            // Unlike the Is* checks, this line needs ex to be non-null.
            text += ": " + ex.Message;
            // X formatting drops leading zeros, e.g. TSPError prints as "(kód 0x1B001)".
            if (UnwrapCode)
                text += $" (kód 0x{ex.ErrorCode:X})";
            if (addRestartAdvice)
                text += " Zkuste aplikaci restartovat.";

            // The original exception is kept as InnerException, so its stack trace and error code
            // stay available.
            return new Exception(text, ex);
        }
    }
}
