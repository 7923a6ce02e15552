using SBCAdES;
using SBX509;
using System.Collections.Generic;

namespace RENBERA.Signing.Validation.Cades.VO
{
    /// <summary>Výsledek ověření jednoho CAdES podpisu.</summary>
    public class ValidationResultVO
    {
        public TSBCAdESSignatureValidity ValidState;
        public TElX509Certificate SigningCert;
        /// <summary>
        /// One entry for each certificate the validator finished, in report order. It stays empty
        /// when none is reported.
        /// </summary>
        public List<CertValidResultVO> CertValidResults = new List<CertValidResultVO>();
    }
}
