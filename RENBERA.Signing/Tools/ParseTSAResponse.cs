using System;
using System.Formats.Asn1;
using System.Linq;
using System.Text;

namespace RENBERA.Signing.Tools
{
    /// <summary>
    /// Rozbor odpovědi TSA (RFC 3161 TimeStampResp): PKIStatusInfo { status, statusString, failInfo }.
    /// </summary>
    public class ParseTSAResponse
    {
        public enum eStatus
        {
            Granted = 0,
            GrantedWithMods = 1,
            Rejection = 2,
            Waiting = 3,
            RevocationWarning = 4,
            RevocationNotification = 5,
        }

        [Flags]
        public enum eFailInfo
        {
            None = 0,
            /// <summary>
            /// Each value is 1 shifted by its ASN.1 bit number, matching the index used in Parse.
            /// </summary>
            BadAlg = 1 << 0,
            BadRequest = 1 << 2,
            BadDataFormat = 1 << 5,
            TimeNotAvailable = 1 << 14,
            UnacceptedPolicy = 1 << 15,
            UnacceptedExtension = 1 << 16,
            AddInfoNotAvailable = 1 << 17,
            SystemFailure = 1 << 25,
        }

        public eStatus Status { get; private set; }
        public eFailInfo FailInfo { get; private set; }
        public string FailInfo_BitString { get; private set; } = string.Empty;
        public string StatusString { get; private set; } = string.Empty;

        /// <summary>
        /// Reads only the PKIStatusInfo at the start of the response. Malformed input throws from
        /// AsnReader, and a status too large for int throws OverflowException.
        /// </summary>
        public static ParseTSAResponse Parse(byte[] response)
        {
            var result = new ParseTSAResponse();
            AsnReader statusInfo = new AsnReader(response, AsnEncodingRules.BER).ReadSequence().ReadSequence();
            result.Status = (eStatus)(int)statusInfo.ReadInteger();

            // statusString is optional and recognised by its SEQUENCE tag. Its UTF8Strings are
            // concatenated without a separator.
            if (statusInfo.HasData && statusInfo.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
            {
                AsnReader texts = statusInfo.ReadSequence();
                var sb = new StringBuilder();
                while (texts.HasData)
                {
                    sb.Append(texts.ReadCharacterString(UniversalTagNumber.UTF8String));
                }
                result.StatusString = sb.ToString();
            }

            // Whatever remains is read as the failInfo BIT STRING.
            if (statusInfo.HasData)
            {
                byte[] bits = statusInfo.ReadBitString(out int unusedBits);
                // Bits are written most significant first, so string index i is ASN.1 bit i. Bytes
                // {0x20} with 5 unused bits give "001", which sets bit 2, BadRequest.
                result.FailInfo_BitString = string.Concat(bits.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
                result.FailInfo_BitString = result.FailInfo_BitString.Substring(0, result.FailInfo_BitString.Length - unusedBits);
                for (int i = 0; i < result.FailInfo_BitString.Length; i++)
                {
                    if (result.FailInfo_BitString[i] == '1')
                    {
                        result.FailInfo |= (eFailInfo)(1 << i);
                    }
                }
            }
            return result;
        }
    }
}
