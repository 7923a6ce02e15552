/*
 * Classifies a SecureBlackbox Certificate as qualified or advanced, signature or seal, and records
 * whether its subject carries a pseudonym, storing each answer in a public boolean field. Analyze
 * keeps the certificate, reads the raw qcStatements extension through a CertificateManager, parses
 * it into a list of OIDs, and then runs the pseudonym check and the classification. Classification
 * tries three issuer-specific rule sets in a fixed order, each gated by a case-insensitive
 * substring test on the issuer RDN. The first set that matches assigns all the flags; if none
 * matches, a generic rule clears everything except the qualified-device flag. Each completed
 * Analyze call reassigns every public field, so nothing carries over from an earlier certificate.
 */
using RENBERA.Shared.Helpers;
using nsoftware.SecureBlackbox;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Signing.Tools.CertTypeDetector
{
    public class CertPropertiesDetectorNew
    {
        #region const
        private static byte[] CONST_OId_Pseudonym = SBStrUtils.__Global.StrToOID("2.5.4.65");
        private static byte[] CONST_OId_Extension_QCStatement = SBStrUtils.__Global.StrToOID("1.3.6.1.5.5.7.1.3");

        #region Zarucenna podpis
        /// <summary>
        /// OIDs are kept in SecureBlackbox's binary OID form. Check_CertPolicyOID turns them back
        /// into dotted strings to compare with PolicyIDs, while Helper_ContainsOid compares them
        /// byte for byte with the parsed qcStatements.
        /// </summary>
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.0");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.2");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPecet = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.1");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPecet = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.3");

        private static byte[] CONST_POSTSIGNUM_OId_QC_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_POSTSIGNUM_OId_QC_ZarucenyPecet = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.2");
        #endregion

        #region ICA
        private static byte[] CONST_ICA_OId_CertPolicy_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.0");
        private static byte[] CONST_ICA_OId_CertPolicy_KvalifikovanyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.2");
        private static byte[] CONST_ICA_OId_CertPolicy_ZarucenyPecet = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.1");
        private static byte[] CONST_ICA_OId_CertPolicy_KvalifikovanyPecet = SBStrUtils.__Global.StrToOID("0.4.0.194112.1.3");

        private static byte[] CONST_ICA_OId_QC_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_ICA_OId_QC_ZarucenyPecet = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.2");
        #endregion

        #region eIdentity
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("1.2.203.27112489.1.10.1.2.7");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPodpis = SBStrUtils.__Global.StrToOID("1.2.203.27112489.1.10.5.1.2");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_ZarucenyPecet = SBStrUtils.__Global.StrToOID("1.2.203.27112489.1.10.2.2.7");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPecet = SBStrUtils.__Global.StrToOID("1.2.203.27112489.1.10.6.1.1");

        private static byte[] CONST_ELDENTITY_OId_QC_ZarucenyPodpis = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_ELDENTITY_OId_QC_ZarucenyPecet = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.6.2");
        #endregion

        /// <summary>
        /// Looked up in the parsed qcStatements on every classification path, issuer-specific or
        /// generic, to set Has_PublicKeyOnQualifyDevice.
        /// </summary>
        private static byte[] CONST_OId_QCS_PublicKeyResidesInQualifiedDevice = SBStrUtils.__Global.StrToOID("0.4.0.1862.1.4");

        #endregion

        /// <summary>
        /// The certificate under analysis. Analyze assigns it and every detector reads it, so the
        /// detectors are only meaningful after Analyze has set it.
        /// </summary>
        private Certificate _sourceCrt;
        /// <summary>
        /// OIDs found in the certificate's qcStatements, rebuilt on each Analyze call and shared by
        /// all classification paths.
        /// </summary>
        private List<byte[]> _qcStatementsParsedOids;

        #region Properties here
        /// <summary>
        /// True if the type was detected by czech rules - ZeTL, RACIO, ICA, Elden, etc..
        /// </summary>
        public bool WasDetectByCZRules;

        /// <summary>
        /// Set by DetectPseudonym, and false when the subject RDN is null.
        /// </summary>
        public bool Has_SubjectPseudonym;
        public bool Has_PublicKeyOnQualifyDevice;
        /// <summary>
        /// Qualified Seal
        /// </summary>
        public bool Has_QualifySeal;
        /// <summary>
        /// Advanced Seal by CZ rules
        /// </summary>
        public bool Has_ZarucenaSeal;
        /// <summary>
        /// Qualified Signature
        /// </summary>
        public bool Has_QualifySignature;
        /// <summary>
        /// Advanced Signature by CZ rules
        /// </summary>
        public bool Has_ZarucenaSignature;
        #endregion

        public CertPropertiesDetectorNew()
        {
        }

        /// <summary>
        /// Must be called before any flag is read. The QC statements are parsed before
        /// classification because all four classification paths read _qcStatementsParsedOids.
        /// </summary>
        public void Analyze(Certificate crt)
        {
            _sourceCrt = crt;

            // detect
            var asn1 = new ASN1_QCStatementParserNew(Helper_GetQCStatement(_sourceCrt));
            _qcStatementsParsedOids = asn1.GetParsedOids();

            DetectPseudonym();
            Detect_QualifyOrSeal();
        }

        private void Testing()
        {
            _ = _sourceCrt;
        }
  

        #region Detection the qualify/ZC signature

        /// <summary>
        /// Each condition stores its detector's result, so WasDetectByCZRules ends true only when
        /// an issuer check succeeds; when all three fail, the last assignment leaves it false and
        /// the generic rule runs. Order matters: an issuer RDN that contains more than one of the
        /// searched names is handled by the earliest rule.
        /// </summary>
        private void Detect_QualifyOrSeal()
        {
            //
            // Post Signum
            //
            if (WasDetectByCZRules = Detect_QualifyOrSeal_PostSignum())
                return;

            //
            // I.CA
            //
            if (WasDetectByCZRules = Detect_QualifyOrSeal_ICA())
                return;

            //
            // eIdentify
            //
            if (WasDetectByCZRules = Detect_QualifyOrSeal_Eldentity())
                return;


            // Its return value is ignored, so the generic path never sets WasDetectByCZRules.
            Detect_QualifyOrSeal_Generic();
        }

        // CZ
        // all others issuer
        private bool Detect_QualifyOrSeal_Generic()
        {
            // For issuers outside the three rule sets, only the qualified-device statement is
            // consulted, and all four seal and signature flags are forced to false.
            bool ContaintsResidesInQualifiedDevice = Helper_ContainsOid(_qcStatementsParsedOids, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice);


            Has_PublicKeyOnQualifyDevice = ContaintsResidesInQualifiedDevice;
            Has_QualifySeal = false;
            Has_QualifySignature = false;
            Has_ZarucenaSeal = false;
            Has_ZarucenaSignature = false;

            return true;            
        }

        /// <summary>
        /// Qualified flags come from either a certificate policy or a QC statement, while the
        /// advanced flags come only from a certificate policy. Example: policies holding just the
        /// qualified-signature policy OID and empty qcStatements give Has_QualifySignature true and
        /// the other three false.
        /// </summary>
        private bool Detect_QualifyOrSeal_PostSignum()
        {
            if (Helper_IsIssuerCA("Postsignum") == false)
                return false;

            var qcStatements = _qcStatementsParsedOids;

            //
            // CertPolicy
            //
            var certPolicy = _sourceCrt.PolicyIDs.Split('|');
            // PolicyIDs is split on '|' into dotted OID strings, so "x|y" becomes ["x","y"]. A
            // policy counts only on an exact ordinal string match, never on a partial OID.
            bool CertPolicy_Zarucenny    = Check_CertPolicyOID(certPolicy, CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPodpis);
            bool CertPolicy_Kvalifikovany = Check_CertPolicyOID(certPolicy, CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPodpis);

            bool CertPolicy_ZarucenyPecet        = Check_CertPolicyOID(certPolicy, CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPecet);
            bool CertPolicy_KvalifikovanyPecet = Check_CertPolicyOID(certPolicy, CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPecet);

            //
            // Qualified statements
            //
            bool ContaintsResidesInQualifiedDevice =  Helper_ContainsOid(qcStatements, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice);

            // These look up the OIDs held in the _QC_ constants, and a match on either one sets
            // the corresponding qualified flag below.
            bool Contains_KvalifikovanyPodpis = Helper_ContainsOid(qcStatements, CONST_POSTSIGNUM_OId_QC_ZarucenyPodpis);
            bool Contains_KvalifikovanyPecet  = Helper_ContainsOid(qcStatements, CONST_POSTSIGNUM_OId_QC_ZarucenyPecet);

            Has_PublicKeyOnQualifyDevice = ContaintsResidesInQualifiedDevice;
            // The non-short-circuit | works on locals that are already computed, so it gives the
            // same result as ||.
            Has_QualifySeal  = (CertPolicy_KvalifikovanyPecet | Contains_KvalifikovanyPecet);
            Has_QualifySignature = (CertPolicy_Kvalifikovany | Contains_KvalifikovanyPodpis);
            Has_ZarucenaSeal = CertPolicy_ZarucenyPecet;
            Has_ZarucenaSignature = CertPolicy_Zarucenny;
            return true;
        }

        /// <summary>
        /// Same steps as the previous detector with its own issuer name and constant set. Only
        /// these inputs differ between the three issuer detectors.
        /// </summary>
        private bool Detect_QualifyOrSeal_ICA()
        {
            if (Helper_IsIssuerCA("I.CA") == false)
                return false;

            var qcStatements = _qcStatementsParsedOids;

            //
            // CertPolicy
            //
            var certPolicy = _sourceCrt.PolicyIDs.Split('|');
            bool CertPolicy_Zarucenny      = Check_CertPolicyOID(certPolicy, CONST_ICA_OId_CertPolicy_ZarucenyPodpis);
            bool CertPolicy_Kvalifikovany = Check_CertPolicyOID(certPolicy, CONST_ICA_OId_CertPolicy_KvalifikovanyPodpis);

            bool CertPolicy_ZarucenyPecet        = Check_CertPolicyOID(certPolicy, CONST_ICA_OId_CertPolicy_ZarucenyPecet);
            bool CertPolicy_KvalifikovanyPecet  = Check_CertPolicyOID(certPolicy, CONST_ICA_OId_CertPolicy_KvalifikovanyPecet);

            //
            // Qualified statements
            //
            bool ContaintsResidesInQualifiedDevice = Helper_ContainsOid(qcStatements, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice);

            bool Contains_KvalifikovanyPodpis = Helper_ContainsOid(qcStatements, CONST_ICA_OId_QC_ZarucenyPodpis);
            bool Contains_KvalifikovanyPecet  = Helper_ContainsOid(qcStatements, CONST_ICA_OId_QC_ZarucenyPecet);

            Has_PublicKeyOnQualifyDevice = ContaintsResidesInQualifiedDevice;
            Has_QualifySeal  = (CertPolicy_KvalifikovanyPecet | Contains_KvalifikovanyPecet);
            Has_QualifySignature = (CertPolicy_Kvalifikovany | Contains_KvalifikovanyPodpis);
            Has_ZarucenaSeal = CertPolicy_ZarucenyPecet;
            Has_ZarucenaSignature = CertPolicy_Zarucenny;
            return true;
        }

        /// <summary>
        /// Third issuer rule, with the same structure and its own issuer name and policy OIDs.
        /// </summary>
        private bool Detect_QualifyOrSeal_Eldentity()
        {
            if (Helper_IsIssuerCA("ACAeID3") == false)
                return false;

            var qcStatements = _qcStatementsParsedOids;

            //
            // CertPolicy
            //
            var certPolicy = _sourceCrt.PolicyIDs.Split('|');
            bool CertPolicy_Zarucenny    = Check_CertPolicyOID(certPolicy, CONST_ELDENTITY_OId_CertPolicy_ZarucenyPodpis);
            bool CertPolicy_Kvalifikovany = Check_CertPolicyOID(certPolicy, CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPodpis);

            bool CertPolicy_ZarucenyPecet        = Check_CertPolicyOID(certPolicy, CONST_ELDENTITY_OId_CertPolicy_ZarucenyPecet);
            bool CertPolicy_KvalifikovanyPecet  = Check_CertPolicyOID(certPolicy, CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPecet);

            //
            // Qualified statements
            //
            bool ContaintsResidesInQualifiedDevice = Helper_ContainsOid(qcStatements, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice);

            bool Contains_KvalifikovanyPodpis = Helper_ContainsOid(qcStatements, CONST_ELDENTITY_OId_QC_ZarucenyPodpis);
            bool Contains_KvalifikovanyPecet  = Helper_ContainsOid(qcStatements, CONST_ELDENTITY_OId_QC_ZarucenyPecet);

            Has_PublicKeyOnQualifyDevice = ContaintsResidesInQualifiedDevice;
            Has_QualifySeal  = (CertPolicy_KvalifikovanyPecet | Contains_KvalifikovanyPecet);
            Has_QualifySignature = (CertPolicy_Kvalifikovany | Contains_KvalifikovanyPodpis);
            Has_ZarucenaSeal = CertPolicy_ZarucenyPecet;
            Has_ZarucenaSignature = CertPolicy_Zarucenny;
            return true;
        }
        #endregion

        /// <summary>
        /// Decodes the subject RDN into pairs and looks for an entry whose first item equals the
        /// pseudonym attribute OID in dotted form.
        /// </summary>
        private void DetectPseudonym()
        {
            // A null subject RDN gives false without being passed to the decoder.
            if(_sourceCrt.SubjectRDN == null)
            { 
                Has_SubjectPseudonym = false;
                return;
            }
            Has_SubjectPseudonym = CertIssuerSubjectDecoder.Decode(_sourceCrt.SubjectRDN).Any(x => x.Item1 == "2.5.4.65");
        }

        /// <summary>
        /// The binary OID is converted to its dotted string once before the scan. An empty policy
        /// array returns false.
        /// </summary>
        private bool Check_CertPolicyOID(string[] certPolicy, byte[] oid)
        {
            string str = SBStrUtils.__Global.OIDToStr(oid);
            for (var i = 0; i < certPolicy.Length; i++)
            {
                if (string.CompareOrdinal(str, certPolicy[i]) == 0)
                    return true;
            }
            return false;
        }

        private static bool Helper_ContainsOid(IEnumerable<byte[]> data, byte[] oid)
        {
            // Two OIDs count as equal when Other.ByteArrayCompare returns 0. An empty list gives
            // false.
            return data.Any(x => Other.ByteArrayCompare(x, oid) == 0) == true;
        }

        private bool Helper_IsIssuerCA(string name)
        {
            // Case-insensitive substring search over the whole issuer RDN text, so the name
            // matches wherever it appears.
            var res = _sourceCrt.IssuerRDN.IndexOf(name,StringComparison.OrdinalIgnoreCase);
            return res >= 0;
        }

        /// <summary>
        /// Reads the qcStatements extension's value as hex text through the CertificateManager
        /// config key and converts it to bytes. Returns null when that text is null or empty.
        /// </summary>
        private static byte[] Helper_GetQCStatement(Certificate cert)
        {
            using (var mng = new CertificateManager())
            {
                mng.Certificate = cert;
                string strQcStatement = mng.Config("ExtQualifiedStatement[Value]");
                if (string.IsNullOrEmpty(strQcStatement))
                    return null;

                return strQcStatement.FromHexToByteArray();
            }
        }
    }

}
