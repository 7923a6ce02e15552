using SBCustomCertStorage;

namespace RENBERA.Signing.Validation.Cades.VO
{
    /// <summary>Nastavení ověření CAdES podpisu.</summary>
    public class ValidateSettingsVO
    {
        /// <summary>Certifikáty, kterým se má navíc důvěřovat (null = jen systémové úložiště).</summary>
        public TElCustomCertStorage TrustedCerts;
    }
}
