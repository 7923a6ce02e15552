using SBX509;
using System.Collections.Generic;

namespace RENBERA.Signing.Validation.Cades.VO
{
    /// <summary>Výsledek ověření certifikátu (řetězu) u podpisu.</summary>
    public class CertValidResultVO
    {
        public TElX509Certificate Cert;
        public TSBCertificateValidity Validity;
        /// <summary>
        /// Decoded from the validator's reason bit code, which is not kept here.
        /// </summary>
        public IEnumerable<Enums.TElX509CertificateValidator.ValidationReasons> Reasons;
        public string ValidationLog;
    }
}
