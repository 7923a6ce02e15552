using RENBERA.Signing.Enums;
using SBX509;
using System;

namespace RENBERA.Signing
{
	/// <summary>
	/// Contains information about a certificate.
	/// </summary>
	public class CustomCertInfo
	{
		/// <summary>
		/// Certificate fingerprint Sha256 digest.
		/// </summary>
		public string CertSHA256Fingerprint;

		/// <summary>
		/// Certificate subject.
		/// </summary>
		public TName Subject;

		/// <summary>
		/// Certificate issuer.
		/// </summary>
		public TName Issuer;

		/// <summary>
		/// Serial number of the certificate.
		/// <para />Stored in human-readable format. The high order is at the beginning of the array.
		/// </summary>
		public byte[] SerialNumber;

		/// <summary>
		/// Certificate start date UTC.
		/// <para />Specification according to the warranty period.
		/// </summary>
		public DateTime ValidFromUtc;

		/// <summary>
		/// Certificate expiry date UTC.
		/// <para />Specification according to the warranty period.
		/// </summary>
		public DateTime ValidToUtc;

		/// <summary>
		/// Qualified certificate..
		/// </summary>
		public YesNowUnkownType IsQCert;

		/// <summary>
		/// Does the certificate have a private key.
		/// </summary>
		public bool HasPrivateKey;

		/// <summary>
		/// Defines a local computer certificate store location that can be used with instances of a certificate store classes.
		/// </summary>
		public SystemStore StoreLocation { get; set; }

		/// <summary>
		/// From text.
		/// </summary>
		public void Set_StoreLocation(string storeLocation)
		{
			// Null becomes empty, and matching is case-insensitive: "MY", "My" and "my" all give
			// My. Empty or any other name gives None.
			storeLocation = (storeLocation ?? string.Empty).ToLower();

			switch (storeLocation)
			{
				case "my"  : this.StoreLocation = SystemStore.My;   break;
				case "root": this.StoreLocation = SystemStore.Root; break;

				default: this.StoreLocation = SystemStore.None; break;
			}
		}

		/// <summary>
		/// None is the first member and the default value, so StoreLocation is None until set.
		/// </summary>
		public enum SystemStore
		{
			None,
			My,
			Root,
		}
	}
}
