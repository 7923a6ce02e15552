// Stand-in for SecureBlackbox (not available here): old-API certificate stores (SBCustomCertStorage, SBWinCertStorage);
// the Windows store is X509Store(CurrentUser) — .NET keeps "My" on Linux too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBX509;

namespace SBCustomCertStorage
{
    public class TElCustomCertStorage : IDisposable
    {
        protected List<TElX509Certificate> _certs = new List<TElX509Certificate>();

        protected virtual List<TElX509Certificate> Certs { get { return _certs; } }

        public int Count { get { return Certs.Count; } }

        public IReadOnlyList<TElX509Certificate> Certificates { get { return Certs; } }

        /// <summary>Index prvního certifikátu s daným otiskem, jinak -1.</summary>
        public int FindFirst(TElCertificateLookup lookup)
        {
            HashAlgorithmName alg = lookup.CertificateHashAlgorithm == 0x7101 ? HashAlgorithmName.SHA1 : HashAlgorithmName.SHA256;
            return Certs.FindIndex(x => x.X509.GetCertHash(alg).AsSpan().SequenceEqual(lookup.CertificateHash));
        }

        /// <summary>Index vydavatele (shoda jména a ověřený podpis), jinak -1.</summary>
        public int GetIssuerCertificate(TElX509Certificate cert)
        {
            return Certs.FindIndex(x => x.X509.SubjectName.RawData.AsSpan().SequenceEqual(cert.X509.IssuerName.RawData) && cert.ValidateWithCA(x));
        }

        public void Dispose()
        {
        }
    }

    public class TElMemoryCertStorage : TElCustomCertStorage
    {
        public void Add(TElX509Certificate cert, bool copyPrivateKey)
        {
            _certs.Add(cert);
        }
    }

    /// <summary>Hledání podle otisku: Criteria 0x1000, CertificateHashAlgorithm 0x7101 = SHA-1, 0x7104 = SHA-256.</summary>
    public class TElCertificateLookup : IDisposable
    {
        public int Criteria { get; set; }
        public int Options { get; set; }
        public byte[] CertificateHash { get; set; }
        public int CertificateHashAlgorithm { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace SBWinCertStorage
{
    using SBCustomCertStorage;
    using SBUtils;

    /// <summary>Systémová úložiště aktuálního uživatele ("My", "Root", "CA").</summary>
    public class TElWinCertStorage : TElCustomCertStorage
    {
        private bool _loaded;

        public TElWinCertStorage()
        {
            SystemStores.Changed += () => _loaded = false;
        }

        public bool ReadOnly { get; set; }

        public TElStringList SystemStores { get; } = new TElStringList();

        protected override List<TElX509Certificate> Certs
        {
            get
            {
                if (!_loaded)
                {
                    _certs = SystemStores.SelectMany(Load).ToList();
                    _loaded = true;
                }
                return _certs;
            }
        }

        private static IEnumerable<TElX509Certificate> Load(string name)
        {
            string storeName = name.Equals("CA", StringComparison.OrdinalIgnoreCase) ? "CertificateAuthority" : name;
            using (var store = new X509Store(Enum.Parse<StoreName>(storeName, true), StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Select(x => new TElX509Certificate(x, name)).ToList();
            }
        }
    }
}
