/*
 * Classifies an X.509 certificate by setting public flags for a subject pseudonym, a key declared
 * to sit on a qualified device, and qualified or Zarucena seal and signature use. Analyze stores
 * the certificate and then runs the pseudonym check and the seal/signature check, and both read
 * that stored certificate. The seal/signature check picks one issuer-specific routine by a
 * case-insensitive substring of the issuer common name, trying them in a fixed order. When none
 * matches, a generic routine sets only the device flag. The issuer routines combine Certificate
 * Policies OIDs with the OIDs that ASN1_QCStatementParser extracts from the QC statements
 * extension.
 */
using SBX509;
using System;
using System.IO;
using SBX509Ext;
using RENBERA.Shared.Helpers;
using SBStrUtils;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Signing.Tools.CertTypeDetector
{
    public class CertPropertiesDetector
    {
        /// <summary>
        /// The certificate under analysis. Only Analyze sets it, and every detection method reads
        /// it, so none of them may run before Analyze assigns it.
        /// </summary>
        private TElX509Certificate _sourceCrt;

        /// <summary>
        /// These hold the results of the last Analyze call. Every call overwrites all six flags,
        /// and they stay false until the first call.
        /// </summary>
        public bool Has_SubjectPseudonym;
        public bool Has_PublicKeyOnQualifyDevice;
        public bool Has_QualifySeal;
        public bool Has_ZarucenaSeal;
        public bool Has_QualifySignature;
        public bool Has_ZarucenaSignature;

        /// <summary>
        /// Subject attribute OID that DetectPseudonym looks up.
        /// </summary>
        private static byte[] CONST_OId_Pseudonym = __Global.StrToOID("2.5.4.65");

        #region CONST_OIDs

        /// <summary>
        /// Extension OID that Helper_GetQCStatement searches for among the certificate's other
        /// extensions.
        /// </summary>
        private static byte[] CONST_OId_Extension_QCStatement = __Global.StrToOID("1.3.6.1.5.5.7.1.3");


        /// <summary>
        /// Policy OIDs that Check_CertPolicyOID matches against the Certificate Policies extension.
        /// The entries ending 1.0 and 1.2 feed the signature flags, and those ending 1.1 and 1.3
        /// feed the seal flags.
        /// </summary>
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPodpis = __Global.StrToOID("0.4.0.194112.1.0");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPodpis = __Global.StrToOID("0.4.0.194112.1.2");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPecet = __Global.StrToOID("0.4.0.194112.1.1");
        private static byte[] CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPecet = __Global.StrToOID("0.4.0.194112.1.3");
        /// <summary>
        /// Sub-OIDs under the 0.4.0.1862.1.6 statement, as unwrapped by ASN1_QCStatementParser. The
        /// .1 sub-OID sets the qualified signature flag and .2 sets the qualified seal flag.
        /// </summary>
        private static byte[] CONST_POSTSIGNUM_OId_QC_ZarucenyPodpis = __Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_POSTSIGNUM_OId_QC_ZarucenyPecet = __Global.StrToOID("0.4.0.1862.1.6.2");

        private static byte[] CONST_ICA_OId_CertPolicy_ZarucenyPodpis = __Global.StrToOID("0.4.0.194112.1.0");
        private static byte[] CONST_ICA_OId_CertPolicy_KvalifikovanyPodpis = __Global.StrToOID("0.4.0.194112.1.2");
        private static byte[] CONST_ICA_OId_CertPolicy_ZarucenyPecet = __Global.StrToOID("0.4.0.194112.1.1");
        private static byte[] CONST_ICA_OId_CertPolicy_KvalifikovanyPecet = __Global.StrToOID("0.4.0.194112.1.3");
        private static byte[] CONST_ICA_OId_QC_ZarucenyPodpis = __Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_ICA_OId_QC_ZarucenyPecet = __Global.StrToOID("0.4.0.1862.1.6.2");

        /// <summary>
        /// Policy OIDs for the third issuer routine, used the same way as the sets above; its QC
        /// sub-OIDs have the same values.
        /// </summary>
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_ZarucenyPodpis = __Global.StrToOID("1.2.203.27112489.1.10.1.2.7");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPodpis = __Global.StrToOID("1.2.203.27112489.1.10.5.1.2");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_ZarucenyPecet = __Global.StrToOID("1.2.203.27112489.1.10.2.2.7");
        private static byte[] CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPecet = __Global.StrToOID("1.2.203.27112489.1.10.6.1.1");
        private static byte[] CONST_ELDENTITY_OId_QC_ZarucenyPodpis = __Global.StrToOID("0.4.0.1862.1.6.1");
        private static byte[] CONST_ELDENTITY_OId_QC_ZarucenyPecet = __Global.StrToOID("0.4.0.1862.1.6.2");
        /// <summary>
        /// Its presence in the QC statements alone sets Has_PublicKeyOnQualifyDevice, in every
        /// routine including the generic one.
        /// </summary>
        private static byte[] CONST_OId_QCS_PublicKeyResidesInQualifiedDevice = __Global.StrToOID("0.4.0.1862.1.4");


        #endregion

        public CertPropertiesDetector()
        {
        }

        /// <summary>
        /// Runs the pseudonym check before the seal/signature check. Neither uses the other's
        /// result, but both need _sourceCrt assigned first.
        /// </summary>
        public void Analyze(TElX509Certificate crt)
        {
            _sourceCrt = crt;

            DetectPseudonym();
            Detect_QualifyOrSeal();
        }

        private void Testing()
        {
            TElX509Certificate cert;
            cert = this._sourceCrt;
            __Global.OIDToStr(cert.Extensions.CertificatePolicies.get_PolicyInformation(1).PolicyIdentifier);

            var v = cert.Extensions.get_OtherExtensions(0).Value;

            Other.ToHex(cert.Extensions.get_OtherExtensions(0).Value);

            cert.IssuerRDN.SaveToDNString();

            MemoryStream stream = new MemoryStream();
            cert.SaveToStream(stream);
            stream.Position = 0;
            var r3444 = stream.ToArray();
        }

        /// <summary>
        /// Each issuer routine returns false when its name isn't in the issuer common name. The
        /// first routine that matches wins and the rest are skipped, so an issuer CN matching only
        /// the second name reaches the second routine.
        /// </summary>
        private void Detect_QualifyOrSeal()
        {
            if (Detect_QualifyOrSeal_PostSignum())
            {
                return;
            }

            if (Detect_QualifyOrSeal_ICA())
            {
                return;
            }

            if (Detect_QualifyOrSeal_Eldentity())
            {
                return;
            }

            // Reached only when no issuer name matched; its return value is ignored.
            Detect_QualifyOrSeal_Generic();
        }

        /// <summary>
        /// Sets the device flag from the QC statements and clears the four seal/signature flags, so
        /// an unrecognised issuer never yields a qualified or Zarucena result.
        /// </summary>
        private bool Detect_QualifyOrSeal_Generic()
        {
            var parser = new ASN1_QCStatementParser(Helper_GetQCStatement(this._sourceCrt));
            var qcPolicies = parser.GetParsedOids();

            var PublicKeyOnQualifyDevice = Helper_ContainsOid(qcPolicies, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice);

            this.Has_PublicKeyOnQualifyDevice = PublicKeyOnQualifyDevice;
            this.Has_QualifySeal = false;
            this.Has_QualifySignature = false;
            this.Has_ZarucenaSeal = false;
            this.Has_ZarucenaSignature = false;
            return true;
        }

        private bool Detect_QualifyOrSeal_PostSignum()
        {
            // Returns false without touching any flag when the issuer name doesn't match, so
            // Detect_QualifyOrSeal can try the next routine.
            if (!Helper_IsIssuerCA("Postsignum"))
            {
                return false;
            }

            // A certificate without the QC statements extension gives a null extension and an
            // empty OID list, so all three QC checks come out false.
            var parser = new ASN1_QCStatementParser(Helper_GetQCStatement(this._sourceCrt));
            var qcPolicies = parser.GetParsedOids();
            var crtPolicies = this._sourceCrt.Extensions.CertificatePolicies;

            //https://www.postsignum.cz/files/pds-en-v3.5-en.pdf
            var po__ZarucenyPodpis = Check_CertPolicyOID(crtPolicies, CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPodpis); //0.4.0.194112.1.0
            var po__KvalifikovanyPodpis = Check_CertPolicyOID(crtPolicies, CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPodpis); //0.4.0.194112.1.2
            var po__ZarucenyPecet = Check_CertPolicyOID(crtPolicies, CONST_POSTSIGNUM_OId_CertPolicy_ZarucenyPecet); //0.4.0.194112.1.1
            var po__KvalifikovanyPecet = Check_CertPolicyOID(crtPolicies, CONST_POSTSIGNUM_OId_CertPolicy_KvalifikovanyPecet); //0.4.0.194112.1.3

            var PublicKeyOnQualifyDevice = Helper_ContainsOid(qcPolicies, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice); //0.4.0.1862.1.4
            var QC__ZarucenyPodpis = Helper_ContainsOid(qcPolicies, CONST_POSTSIGNUM_OId_QC_ZarucenyPodpis); // 0.4.0.1862.1.6.1
            var QC__ZarucenyPecet = Helper_ContainsOid(qcPolicies, CONST_POSTSIGNUM_OId_QC_ZarucenyPecet); // 0.4.0.1862.1.6.2

            this.Has_PublicKeyOnQualifyDevice = PublicKeyOnQualifyDevice;
            // The qualified flags accept either source, the certificate policy or the QC sub-OID,
            // while the Zarucena flags come only from policies. Example: policy 0.4.0.194112.1.0
            // plus QC sub-OID 0.4.0.1862.1.6.1 leaves both Has_QualifySignature and
            // Has_ZarucenaSignature true.
            this.Has_QualifySeal = po__KvalifikovanyPecet || QC__ZarucenyPecet;
            this.Has_QualifySignature = po__KvalifikovanyPodpis || QC__ZarucenyPodpis;
            this.Has_ZarucenaSeal = po__ZarucenyPecet;
            this.Has_ZarucenaSignature = po__ZarucenyPodpis;
            return true;
        }

        /// <summary>
        /// Uses the same steps and flag rules as the routine above, with its own constant set, and
        /// is tried second.
        /// </summary>
        private bool Detect_QualifyOrSeal_ICA()
        {
            if (!Helper_IsIssuerCA("I.CA"))
            {
                return false;
            }

            var parser = new ASN1_QCStatementParser(Helper_GetQCStatement(this._sourceCrt));
            var qcPolicies = parser.GetParsedOids();
            var crtPolicies = this._sourceCrt.Extensions.CertificatePolicies;

            //https://www.ica.cz/upload/documents/terms_and_conditions/2017/TC%20Q%20and%20TC%20F_eIDAS_V3_EN.pdf
            var ica__ZarucenyPodpis = Check_CertPolicyOID(crtPolicies, CONST_ICA_OId_CertPolicy_ZarucenyPodpis); // 0.4.0.194112.1.0
            var ica__KvalifikovanyPodpis = Check_CertPolicyOID(crtPolicies, CONST_ICA_OId_CertPolicy_KvalifikovanyPodpis); // 0.4.0.194112.1.2
            var ica__ZarucenyPecet = Check_CertPolicyOID(crtPolicies, CONST_ICA_OId_CertPolicy_ZarucenyPecet); // 0.4.0.194112.1.1
            var ica__KvalifikovanyPecet = Check_CertPolicyOID(crtPolicies, CONST_ICA_OId_CertPolicy_KvalifikovanyPecet); // 0.4.0.194112.1.3

            var PublicKeyOnQualifyDevice = Helper_ContainsOid(qcPolicies, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice); // 0.4.0.1862.1.4
            var QC__ZarucenyPodpis = Helper_ContainsOid(qcPolicies, CONST_ICA_OId_QC_ZarucenyPodpis); // 0.4.0.1862.1.6.1
            var QC__ZarucenyPecet = Helper_ContainsOid(qcPolicies, CONST_ICA_OId_QC_ZarucenyPecet); // 0.4.0.1862.1.6.2

            this.Has_PublicKeyOnQualifyDevice = PublicKeyOnQualifyDevice;
            this.Has_QualifySeal = ica__KvalifikovanyPecet || QC__ZarucenyPecet;
            this.Has_QualifySignature = ica__KvalifikovanyPodpis || QC__ZarucenyPodpis;
            this.Has_ZarucenaSeal = ica__ZarucenyPecet;
            this.Has_ZarucenaSignature = ica__ZarucenyPodpis;
            return true;
        }
        /// <summary>
        /// Uses the same steps and flag rules again and is tried third; its policy OIDs differ from
        /// the first two sets.
        /// </summary>
        private bool Detect_QualifyOrSeal_Eldentity()
        {
            if (!Helper_IsIssuerCA("eldentity"))
            {
                return false;
            }

            var parser = new ASN1_QCStatementParser(Helper_GetQCStatement(this._sourceCrt));
            var qcPolicies = parser.GetParsedOids();
            var crtPolicies = this._sourceCrt.Extensions.CertificatePolicies;

            // https://eidas.ec.europa.eu/efda/tl-browser/#/screen/tl/CZ/227/status/0
            var eld__ZarucenyPodpis = Check_CertPolicyOID(crtPolicies, CONST_ELDENTITY_OId_CertPolicy_ZarucenyPodpis); // 1.2.203.27112489.1.10.1.2.7
            var eld__KvalifikovanyPodpis = Check_CertPolicyOID(crtPolicies, CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPodpis); // 1.2.203.27112489.1.10.5.1.2
            var eld__ZarucenyPecet = Check_CertPolicyOID(crtPolicies, CONST_ELDENTITY_OId_CertPolicy_ZarucenyPecet); //1.2.203.27112489.1.10.2.2.7
            var eld__KvalifikovanyPecet = Check_CertPolicyOID(crtPolicies, CONST_ELDENTITY_OId_CertPolicy_KvalifikovanyPecet); // 1.2.203.27112489.1.10.6.1.1

            var PublicKeyOnQualifyDevice = Helper_ContainsOid(qcPolicies, CONST_OId_QCS_PublicKeyResidesInQualifiedDevice); // 0.4.0.1862.1.4
            var QC__ZarucenyPodpis = Helper_ContainsOid(qcPolicies, CONST_ELDENTITY_OId_QC_ZarucenyPodpis); // 0.4.0.1862.1.6.1
            var QC__ZarucenyPecet = Helper_ContainsOid(qcPolicies, CONST_ELDENTITY_OId_QC_ZarucenyPecet); //0.4.0.1862.1.6.2

            this.Has_PublicKeyOnQualifyDevice = PublicKeyOnQualifyDevice;
            this.Has_QualifySeal = eld__KvalifikovanyPecet || QC__ZarucenyPecet;
            this.Has_QualifySignature = eld__KvalifikovanyPodpis || QC__ZarucenyPodpis;
            this.Has_ZarucenaSeal = eld__ZarucenyPecet;
            this.Has_ZarucenaSignature = eld__ZarucenyPodpis;
            return true;
        }
        /// <summary>
        /// Sets Has_SubjectPseudonym when the subject name has a non-empty value for the pseudonym
        /// OID; a missing subject name gives false.
        /// </summary>
        private void DetectPseudonym()
        {
            if (this._sourceCrt.SubjectRDN == null)
            {
                this.Has_SubjectPseudonym = false;
            }
            else
            {
                var qVal = this._sourceCrt.SubjectRDN.GetFirstValueByOID(CONST_OId_Pseudonym);
                this.Has_SubjectPseudonym = qVal.Length > 0;
            }
        }

        /// <summary>
        /// Scans the policy entries one by one, comparing each PolicyIdentifier byte for byte with
        /// oid, and returns true on the first match.
        /// </summary>
        private bool Check_CertPolicyOID(TElCertificatePoliciesExtension cpe, byte[] oid)
        {
            for (int i = 0; i < cpe.Count; i++)
            {
                if (Other.ByteArrayCompare(oid, cpe.get_PolicyInformation(i).PolicyIdentifier) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any element equals oid byte for byte; an empty sequence gives false.
        /// </summary>
        private static bool Helper_ContainsOid(IEnumerable<byte[]> data, byte[] oid)
        {
            return data.Any(x => Other.ByteArrayCompare(x, oid) == 0);
        }

        /// <summary>
        /// Case-insensitive ordinal substring test on the issuer common name, so a name also
        /// matches any longer CN that contains it.
        /// </summary>
        private bool Helper_IsIssuerCA(string name)
        {
            return _sourceCrt.IssuerName.CommonName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the first non-standard extension whose OID equals the QC statements OID, or null
        /// when there is none. A null is passed on to ASN1_QCStatementParser, which then reports no
        /// OIDs.
        /// </summary>
        private static TElCustomExtension Helper_GetQCStatement(TElX509Certificate cert)
        {
            for (int i = 0; i < cert.Extensions.OtherCount; i++)
            {
                TElCustomExtension c2 = cert.Extensions.get_OtherExtensions(i);
                if (Other.ByteArrayCompare(c2.OID, CONST_OId_Extension_QCStatement) == 0)
                {
                    return c2;
                }
            }

            return null;
        }
    }
}
