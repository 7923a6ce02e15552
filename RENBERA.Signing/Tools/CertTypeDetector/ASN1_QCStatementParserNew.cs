/*
 * Extracts object identifiers from a DER buffer holding a list of qualified-certificate
 * statements. The constructor stores the buffer, and GetParsedOids loads it into an ASN.1 tree. It
 * walks each SEQUENCE child of the outer SEQUENCE and reads the OID in that child's first
 * position. For the etsi-qcs group OID it returns the OID that opens the statement's second
 * element, if that element is a SEQUENCE; any other OID is returned as it is. Missing or mistyped
 * elements add no entry.
 */
using System.Collections.Generic;
using System.Linq;
using SBASN1Tree;
using SBStrUtils;
using static RENBERA.Shared.Helpers.Other;

namespace RENBERA.Signing.Tools.CertTypeDetector {
    internal class ASN1_QCStatementParserNew {

        // ASN.1 tag of a SEQUENCE
        private const byte Asn1SequenceConst = 48;
        // ASN.1 tag of an OBJECT IDENTIFIER
        private const byte CONST_ASN1_PrimitiveTag_OId = 6;
                
        // Type
        //      -OId
        //              0.4.0.1862.1.6   etsi-qcs (Qualified certificate statement) Qualified certificate statements
        private static byte[] CONST_OId_Group_QCS = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6");
        
        // Data read from cert extension
        private byte[] _data;
         
        public ASN1_QCStatementParserNew(byte[] dataForParse) {
            _data = dataForParse;
        }

        // returns collection of oids for match
        public List<byte[]> GetParsedOids() {
            List<byte[]> lstFound = new List<byte[]>();
            
            // The tree is disposed when the block ends, so the nodes returned by
            // Parse_1stLevelOids are only used inside it.
            using (TElASN1ConstrainedTag asnCT = new TElASN1ConstrainedTag()) {
                foreach ((byte[] oid, TElASN1ConstrainedTag node) line in Parse_1stLevelOids(asnCT)) {
                    if (ByteArrayCompare(line.oid, CONST_OId_Group_QCS) == 0) { // custom OId -> get sub node
                        // Index 1 is the element after the statement's OID. For example, a
                        // statement (0.4.0.1862.1.6, SEQUENCE{oidX, ...}) adds oidX, not
                        // 0.4.0.1862.1.6.
                        TElASN1ConstrainedTag nodeSub = Helper_GetASN1_SequenceNode(node: line.node, index: 1);
                        if (nodeSub != null) {
                            byte[] foundOid = Helper_GetASN1_OId(nodeSub, 0);
                            if (foundOid.Length > 0) lstFound.Add(foundOid);
                        }
                        
                    } else { // standard OId -> value is OId itself
                        lstFound.Add(line.oid);
                    }
                }

                return lstFound;
            }
            
        }
        
            
        
        private List<(byte[] oid, TElASN1ConstrainedTag node)> Parse_1stLevelOids(TElASN1ConstrainedTag asnCT) {
            List<(byte[] oid, TElASN1ConstrainedTag node)> lstFound = new List<(byte[] oid, TElASN1ConstrainedTag node)>();

            // Null data returns an empty list without loading anything.
            if (_data == null) return lstFound;
            asnCT.LoadFromBuffer(_data, true);
            // Only the first top-level field is examined; if it is not a SEQUENCE, the result is
            // empty.
            if (asnCT.GetField(0).CheckType(Asn1SequenceConst, true)) {
                TElASN1ConstrainedTag tblExt = (TElASN1ConstrainedTag) asnCT.GetField(0);
                
                for (int i = 0; i < tblExt.Count; i++) {
                    TElASN1ConstrainedTag nodeSeq = Helper_GetASN1_SequenceNode(tblExt, i);
                    if (nodeSeq != null) {
                        byte[] oid = Helper_GetASN1_OId(nodeSeq, 0);

                        if (oid.Length > 0) lstFound.Add((oid, nodeSeq));
                    }
                }
            }

            return lstFound;
        }
    
    
    

        private static TElASN1ConstrainedTag Helper_GetASN1_SequenceNode(TElASN1ConstrainedTag node, int index) {
            // An index past Count returns null rather than reading a missing field.
            if (index >= node.Count) return null; // can cause at standard OId like 2.5.29.35
            TElASN1CustomTag tag = node.GetField(index);
            return tag.CheckType(Asn1SequenceConst, true) ? (TElASN1ConstrainedTag) tag : null;
        }
        
        private static byte[] Helper_GetASN1_OId(TElASN1ConstrainedTag node, int index) {
            if (index >= node.Count) return new byte [0];
            TElASN1CustomTag tag = node.GetField(index);
            // A missing index or a non-OID tag yields an empty array, which callers skip by
            // checking Length > 0.
            return tag.CheckType(CONST_ASN1_PrimitiveTag_OId, false) ? ((TElASN1SimpleTag) tag).Content : new byte[0];
        }
    }
}
