// Stand-in for SecureBlackbox (not available here): old-API ASN.1 tree (SBASN1Tree) and OID helpers (SBStrUtils),
// handing on to System.Formats.Asn1.
using System;
using System.Collections.Generic;
using System.Formats.Asn1;

namespace SBASN1Tree
{
    public class TElASN1CustomTag
    {
        /// <summary>Identifikační oktet (třída, constructed, číslo tagu).</summary>
        internal byte TagId;

        public bool CheckType(byte tag, bool constructed)
        {
            return TagId == (constructed ? tag | 0x20 : tag);
        }
    }

    public class TElASN1ConstrainedTag : TElASN1CustomTag, IDisposable
    {
        private readonly List<TElASN1CustomTag> _fields = new List<TElASN1CustomTag>();

        /// <summary>Načte DER; nejvyšší TLV jsou pak potomky tohoto kořene.</summary>
        public bool LoadFromBuffer(byte[] buffer, bool clear)
        {
            _fields.Clear();
            try
            {
                Parse(new AsnReader(buffer, AsnEncodingRules.BER), this);
                return true;
            }
            catch (AsnContentException)
            {
                return false;
            }
        }

        private static void Parse(AsnReader reader, TElASN1ConstrainedTag parent)
        {
            while (reader.HasData)
            {
                ReadOnlyMemory<byte> tlv = reader.PeekEncodedValue();
                Asn1Tag tag = reader.PeekTag();
                TElASN1CustomTag field;
                if (tag.IsConstructed)
                {
                    var c = new TElASN1ConstrainedTag();
                    Parse(reader.ReadSequence(tag), c);
                    field = c;
                }
                else
                {
                    AsnDecoder.ReadEncodedValue(tlv.Span, AsnEncodingRules.BER, out int offset, out int length, out _);
                    field = new TElASN1SimpleTag { Content = tlv.Slice(offset, length).ToArray() };
                    reader.ReadEncodedValue();
                }
                field.TagId = tlv.Span[0];
                parent._fields.Add(field);
            }
        }

        public int Count { get { return _fields.Count; } }

        public TElASN1CustomTag GetField(int index)
        {
            return _fields[index];
        }

        public void Dispose()
        {
        }
    }

    public class TElASN1SimpleTag : TElASN1CustomTag
    {
        public byte[] Content;
    }
}

namespace SBStrUtils
{
    public static class __Global
    {
        /// <summary>Obsahové bajty OID (bez tagu a délky).</summary>
        public static byte[] StrToOID(string oid)
        {
            var writer = new AsnWriter(AsnEncodingRules.DER);
            writer.WriteObjectIdentifier(oid);
            byte[] der = writer.Encode();
            AsnDecoder.ReadEncodedValue(der, AsnEncodingRules.DER, out int offset, out int length, out _);
            return der.AsSpan(offset, length).ToArray();
        }

        /// <summary>SEQUENCE OF SEQUENCE (DER): první OID každé položky, v pořadí.</summary>
        internal static List<string> ReadFirstOids(byte[] extValue)
        {
            var oids = new List<string>();
            AsnReader seq = new AsnReader(extValue, AsnEncodingRules.DER).ReadSequence();
            while (seq.HasData)
                oids.Add(seq.ReadSequence().ReadObjectIdentifier());
            return oids;
        }

        public static string OIDToStr(byte[] oidContent)
        {
            byte[] der = new byte[oidContent.Length + 2];
            der[0] = 0x06;
            der[1] = (byte)oidContent.Length;
            oidContent.CopyTo(der, 2);
            return AsnDecoder.ReadObjectIdentifier(der, AsnEncodingRules.DER, out _);
        }
    }
}
