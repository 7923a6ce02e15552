using System;

using SBX509;
using SBCustomCertStorage;

namespace RENBERA.Signing
{
	/// <summary>
	/// For working with certificate stores of the SecureBlackbox legacy API.
	/// </summary>
	public class OldAPI_Certificate: IDisposable
	{
		/// <summary>
		/// Certificate.
		/// </summary>
		public TElX509Certificate Cert { get; private set; }

		/// <summary>
		/// Link to certificate storage.
		/// </summary>
		public TElCustomCertStorage CertStorage { get; private set; }

		/// <summary>
		/// When false, Dispose releases only Cert and leaves CertStorage open.
		/// </summary>
		bool _canDisposeSource;

		/// <summary>
		/// Shared "not found" result. Both members are null, so disposing it has no effect.
		/// </summary>
		public static readonly OldAPI_Certificate Null = new OldAPI_Certificate(null, null);

		public OldAPI_Certificate(TElX509Certificate cert): this(cert, null, false)
		{
		}

		public OldAPI_Certificate(TElX509Certificate cert, TElCustomCertStorage certStorage, bool canDisposeSource = false)
		{
			this.Cert        = cert;
			this.CertStorage = certStorage;

			_canDisposeSource = canDisposeSource;
		}

		/// <summary>
		/// Allows you to dispose of the resources used by the certificate store.
		/// </summary>
		public void AllowDisposeSource()
		{
			// Call before Dispose so the storage is disposed as well.
			_canDisposeSource = true;
		}

		public void Dispose()
		{
			// Nulling after disposal makes repeated Dispose calls harmless.
			Cert?.Dispose();
			Cert = null;

			if (_canDisposeSource)
			{
				CertStorage?.Dispose();
				CertStorage = null;
			}
		}
	}
}
