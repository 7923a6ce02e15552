// Stand-in for SecureBlackbox (not available here): old-API small types and globals
// (SBTypes, SBBufferUtils, SBUtils, SBBaseClasses). Licence calls only keep the key.
using System;
using System.Collections.Generic;

namespace SBTypes
{
    /// <summary>SHA-256 otisk (32 bajtů).</summary>
    public struct TMessageDigest256
    {
        internal readonly byte[] Bytes;

        internal TMessageDigest256(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}

namespace SBBufferUtils
{
    public static class __Global
    {
        /// <summary>64 hex znaků bez oddělovačů (velká písmena pro upperCase = true).</summary>
        public static string DigestToStr256(SBTypes.TMessageDigest256 digest, bool upperCase)
        {
            string hex = Convert.ToHexString(digest.Bytes);
            return upperCase ? hex : hex.ToLowerInvariant();
        }
    }
}

namespace SBUtils
{
    public class TElStringList : List<string>
    {
        internal event Action Changed;

        public new void Add(string item)
        {
            base.Add(item);
            Changed?.Invoke();
        }

        /// <summary>Řádky spojené novými řádky.</summary>
        public string Text { get { return string.Join(Environment.NewLine, this); } }

        /// <summary>
        /// Unlike a Delphi-style string list, this does not hold back Changed. Each Add still
        /// raises it, and EndUpdate raises it once more.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
            Changed?.Invoke();
        }
    }

    public static class __Global
    {
        internal static string LicenseKey;

        public static void SetLicenseKey(string key)
        {
            LicenseKey = key;
        }
    }
}

namespace SBBaseClasses
{
    /// <summary>Základ všech chyb SecureBlackbox.</summary>
    public class ESecureBlackboxError : Exception
    {
        public int ErrorCode { get; }

        public ESecureBlackboxError(int errorCode, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}
