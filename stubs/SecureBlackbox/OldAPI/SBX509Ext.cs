// Stand-in for SecureBlackbox (not available here): old-API certificate extensions (SBX509Ext),
// read from X509Certificate2.Extensions (DER parsing in SBStrUtils).
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SBX509Ext
{
    public class TElCertificateExtensions
    {
        private readonly List<TElCustomExtension> _others = new List<TElCustomExtension>();

        internal TElCertificateExtensions(X509Certificate2 cert)
        {
            CertificatePolicies = new TElCertificatePoliciesExtension();
            foreach (X509Extension ext in cert.Extensions)
            {
                if (ext.Oid.Value == "2.5.29.32")
                {
                    CertificatePolicies = new TElCertificatePoliciesExtension(ext.RawData);
                }
                else
                {
                    // Every extension except certificate policies lands here, including ones
                    // SecureBlackbox parses into typed properties, so OtherCount is larger than in
                    // the library.
                    _others.Add(new TElCustomExtension { OID = SBStrUtils.__Global.StrToOID(ext.Oid.Value), Value = ext.RawData });
                }
            }
        }

        /// <summary>Vždy nenulové (prázdné, když rozšíření chybí).</summary>
        public TElCertificatePoliciesExtension CertificatePolicies { get; private set; }

        public int OtherCount { get { return _others.Count; } }

        public TElCustomExtension get_OtherExtensions(int index)
        {
            return _others[index];
        }
    }

    public class TElCustomExtension
    {
        /// <summary>Obsahové bajty OID.</summary>
        public byte[] OID;

        /// <summary>Obsah extnValue (DER).</summary>
        public byte[] Value;
    }

    public class TElCertificatePoliciesExtension : TElCustomExtension
    {
        private readonly List<TElSinglePolicyInformation> _policies = new List<TElSinglePolicyInformation>();

        internal TElCertificatePoliciesExtension()
        {
        }

        internal TElCertificatePoliciesExtension(byte[] value)
        {
            Value = value;
            foreach (string oid in SBStrUtils.__Global.ReadFirstOids(value))
            {
                // Only the policy identifier is kept. Policy qualifiers, which SecureBlackbox
                // exposes, are dropped.
                _policies.Add(new TElSinglePolicyInformation { PolicyIdentifier = SBStrUtils.__Global.StrToOID(oid) });
            }
        }

        public int Count { get { return _policies.Count; } }

        public TElSinglePolicyInformation get_PolicyInformation(int index)
        {
            return _policies[index];
        }
    }

    public class TElSinglePolicyInformation
    {
        public byte[] PolicyIdentifier;
    }

    /// <summary>Druh obecného jména (jen jako typ parametru událostí).</summary>
    public enum TSBGeneralName
    {
        gnUnknown,
        gnRFC822Name,
        gnDNSName,
        gnDirectoryName,
        gnUniformResourceIdentifier,
        gnIPAddress,
    }
}
