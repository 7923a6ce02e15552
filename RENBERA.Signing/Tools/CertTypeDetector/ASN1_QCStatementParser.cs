/*
 * Reads the raw value of a certificate extension that holds QC statements as DER and reduces it to
 * a flat list of statement OIDs. Parse_1stLevelOids walks the outer SEQUENCE and pairs the leading
 * OID of each statement with that statement's own SEQUENCE node. GetParsedOids replaces the group
 * OID 0.4.0.1862.1.6 with the first OID nested in that statement's second field and keeps every
 * other statement OID unchanged. Missing or malformed parts are skipped without throwing, so
 * callers just get a shorter list.
 */
using SBASN1Tree;
using System;
using System.Collections.Generic;
using RENBERA.Shared.Helpers;
using SBStrUtils;
using SBX509Ext;

namespace RENBERA.Signing.Tools.CertTypeDetector
{
    internal class ASN1_QCStatementParser
    {
        /// <summary>
        /// This statement OID is unwrapped rather than reported: only the first OID of its nested
        /// SEQUENCE goes into the result.
        /// </summary>
        private static byte[] CONST_OId_Group_QCS = __Global.StrToOID("0.4.0.1862.1.6");
        private readonly TElCustomExtension _data;

        /// <summary>
        /// Tato třída slouží k načtení základní ASN1 struktury OID do poledu OID
        /// </summary>
        /// <param name="dataForParse"></param>
        public ASN1_QCStatementParser(TElCustomExtension dataForParse)
        {
            // The extension may be null; parsing then yields an empty list.
            this._data = dataForParse;
        }

        /// <summary>
        /// Metoda načítá do pole základní QC extension.
        /// QCStatement na první úrovni které jsou vnořeny do 1.3.6.1.5.5.7.1.3 relevantní OID se specifickým chování, které je zpracováno zvlášt
        /// </summary>
        /// <returns></returns>
        public List<byte[]> GetParsedOids()
        {
            List<byte[]> result = new List<byte[]>();

            // Example: the statements [0.4.0.1862.1.4] and [0.4.0.1862.1.6,
            // SEQUENCE{0.4.0.1862.1.6.1}] produce {0.4.0.1862.1.4, 0.4.0.1862.1.6.1}.
            foreach (var l1oid in Parse_1stLevelOids())
            {
                if (Other.ByteArrayCompare(l1oid.Item1, CONST_OId_Group_QCS) == 0)
                {
                    var node = Helper_GetASN1_SequenceNode(l1oid.Item2, 1);

                    if (node != null)
                    {
                        var subOid = Helper_GetASN1_OId(node, 0);
                        // A group statement with no OID at that position adds nothing, not even
                        // the group OID itself.
                        if (subOid.Length > 0)
                        {
                            result.Add(subOid);
                        }
                    }

                }
                else
                {
                    result.Add(l1oid.Item1);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the extension value into an ASN.1 tree. Returns the first-field OID content of
        /// each child SEQUENCE of the top-level SEQUENCE, paired with the child node, in document
        /// order.
        /// </summary>
        private List<(byte[], TElASN1ConstrainedTag)> Parse_1stLevelOids()
        {
            List<(byte[], TElASN1ConstrainedTag)> oids = new List<(byte[], TElASN1ConstrainedTag)>();
            if (this._data == null)
            {
                return oids;
            }

            TElASN1ConstrainedTag root = new TElASN1ConstrainedTag();
            root.LoadFromBuffer(this._data.Value, true);

            // Tag 48 is a constructed SEQUENCE; any other top-level type gives an empty list.
            if (root.GetField(0).CheckType(48, true))
            {
                TElASN1ConstrainedTag qcs = (TElASN1ConstrainedTag)root.GetField(0);
                for (int i = 0; i < qcs.Count; i++)
                {
                    var level1 = Helper_GetASN1_SequenceNode(qcs, i);
                    if (level1 != null)
                    {
                        byte[] l1Content = Helper_GetASN1_OId(level1, 0);

                        // Children that aren't SEQUENCEs, or that don't start with an OID, are
                        // dropped.
                        if (l1Content.Length != 0)
                        {
                            oids.Add((l1Content, level1));
                        }
                    }
                }
            }

            return oids;
        }

        /// <summary>
        /// Returns the child at index only if it is a constructed SEQUENCE, otherwise null; an
        /// out-of-range index also gives null.
        /// </summary>
        private static TElASN1ConstrainedTag Helper_GetASN1_SequenceNode(TElASN1ConstrainedTag node, int index)
        {
            if (index >= node.Count)
            {
                return null;
            };

            var qcs = node.GetField(index);

            if (qcs.CheckType(48, true))
            {
                return (TElASN1ConstrainedTag)qcs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the content bytes of a primitive OID (tag 6) at index. An out-of-range index or
        /// a field of another type gives an empty array rather than null, so callers test Length.
        /// </summary>
        private static byte[] Helper_GetASN1_OId(TElASN1ConstrainedTag node, int index)
        {
            if (index >= node.Count)
            {
                return new byte[0];
            };

            var field = node.GetField(index);

            if (field.CheckType(6, false))
            {
                TElASN1SimpleTag oid = (TElASN1SimpleTag)field;
                return oid.Content;
            }
            else
            {
                return new byte[0];
            }
        }
    }
}
