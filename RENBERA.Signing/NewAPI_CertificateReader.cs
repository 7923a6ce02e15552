using System;

namespace RENBERA.Signing
{
	/// <summary>
	/// For working with certificate stores from nsoftware.<para />
	/// Be sure to use the .Dispose () method for all external resources. Use the <see langword="using"/> statement.
	/// </summary>
	public class NewAPI_Certificate: IDisposable
	{
		/// <summary>
		/// Certificate.
		/// </summary>
		public nsoftware.SecureBlackbox.Certificate Cert { get; private set; }
		
		/// <summary>
		/// Link to certificate storage.
		/// </summary>
		public nsoftware.SecureBlackbox.CertificateStorage CertStorage { get; private set; }

		/// <summary>
		/// When false, Dispose releases only Cert and leaves CertStorage to its owner.
		/// </summary>
		bool _canDisposeSource;

		/// <summary>
		/// Shared "not found" result. Disposing it does nothing because both members are null.
		/// </summary>
		public static readonly NewAPI_Certificate Null = new NewAPI_Certificate(null, null);

		public NewAPI_Certificate(nsoftware.SecureBlackbox.Certificate cert): this(cert, null, false)
		{
		}

		public NewAPI_Certificate(nsoftware.SecureBlackbox.Certificate cert, nsoftware.SecureBlackbox.CertificateStorage certStorage, bool canDisposeSource = false)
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
			// Must be called before Dispose for the storage to be disposed too.
			_canDisposeSource = true;
		}

		public void Dispose()
		{
			// Fields are nulled after disposal, so a second Dispose call releases nothing further.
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
