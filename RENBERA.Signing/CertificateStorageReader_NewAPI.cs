#pragma warning disable CS0168
#pragma warning disable CS0219 // Переменная присвоена, но ее значение не использовано
#pragma warning disable CS0618 // Тип или член устарел
#pragma warning disable CS1701 // Предполагается, что при ссылке на сборку "SecureBlackbox.NET.Standard 19.0.8474.0, Culture=neutral, PublicKeyToken=1ae19bfd872aa61b" будет получена сборка, ссылающаяся на сборку "System.Runtime, Version=4.0.10.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a". Если это правильно, устраните эти различия, добавив перенаправление сборки связанных сборок в файл конфигурации программы.

using RENBERA.Shared.Helpers;
using RENBERA.Shared.Tools.AppLogProxy;
using RENBERA.Signing.Enums;
using SBUtils;
using SBX509;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using nsoftware.SecureBlackbox;
using SBCustomCertStorage;

using IAppLogProxy = RENBERA.Shared.Tools.AppLogProxy.IAppLogProxy;
using AppLogProxy_Empty = RENBERA.Shared.Tools.AppLogProxy.AppLogProxy_Empty;

namespace RENBERA.Signing
{
	/// <summary>
	/// Provides access to the Operating System certificate storage.
	/// </summary>
	public class CertificateStorageReader_NewAPI
	{
		/// <summary>
		/// Only the parameterized constructor fills these sets. The parameterless one leaves them
		/// null.
		/// </summary>
		HashSet<string> _QCAcerts_DiggestLookup;
		HashSet<string> _QCAcerts_SubjectsCNLookup;
		/// <summary>
		/// Defaults to a no-op logger, but the parameterized constructor assigns its argument as
		/// given, null included.
		/// </summary>
		IAppLogProxy    _logger = AppLogProxy_Empty.Default;

		/// <summary>
		/// Initialize an instance of the class for the detection of a Qualified certificate.
		/// </summary>
		/// <param name="QCAFingerprints">Sha256 fingerprints of Certificate Authority's certificates with QC.</param>
		/// <param name="QCASubjects">Certificate Authority's certificate subjects.</param>
		/// <param name="logger">Logger for debugging.</param>
		public CertificateStorageReader_NewAPI(IEnumerable<string> QCAFingerprints, IEnumerable<TName> QCASubjects, IAppLogProxy logger)
		{
			// The default string comparer is ordinal and case-sensitive, so a fingerprint matches
			// only in the same letter case. Duplicate fingerprints collapse into one entry.
			_QCAcerts_DiggestLookup    = new HashSet<string>(QCAFingerprints);
			// CAs are keyed by CommonName alone, so two subjects with the same CN become one
			// entry.
			_QCAcerts_SubjectsCNLookup = new HashSet<string>(QCASubjects.Select(x => x.CommonName));
			_logger = logger;
		}

		/// <summary>
		/// Initialize instance of the class to obtain certification storage.
		/// </summary>
		public CertificateStorageReader_NewAPI()
		{
		}

		/// <summary>
		/// Reads the certificate from the certificate store based on the certificate fingerprint SHA1. The reader can search the local certificate store for certificates in the user store ("MY").
		/// <para />Returns <see cref="NewAPI_Certificate.Null"/> if no certificate was found.<para />
		/// <para />Remember to call the Dispose method when working with the <see cref="NewAPI_Certificate"/> class or use <see langword="using"/>.<para />
		/// Сaution the object of the class contains external resources.<para />
		/// </summary>
		/// <param name="fingerPrint">Certificate fingerprint sha1 digest. Upper case.</param>
		public static NewAPI_Certificate GetCert_BySHA1(string fingerPrint)
		{
			// Only the length is checked: 40 hex characters for a 20-byte digest. The characters
			// and their case pass through unchanged.
			if (string.IsNullOrEmpty(fingerPrint) || fingerPrint.Length != 40)
				throw new ArgumentException("No SHA1 fingerprint");

			return GetCert_By(fingerPrint);
		}

		/// <summary>
		/// Reads the certificate from the certificate store based on the certificate fingerprint SHA256. The reader can search the local certificate store for certificates in the user store ("MY").
		/// <para />Returns <see cref="NewAPI_Certificate.Null"/> if no certificate was found.<para />
		/// <para />Remember to call the Dispose method when working with the <see cref="NewAPI_Certificate"/> class or use <see langword="using"/>.<para />
		/// Сaution the object of the class contains external resources.<para />
		/// </summary>
		/// <param name="fingerPrint">Certificate fingerprint sha256 digest. Upper case.</param>
		public static NewAPI_Certificate GetCert_BySHA256(string fingerPrint)
		{
			// 64 hex characters for a 32-byte digest. Content and case are not validated.
			if (string.IsNullOrEmpty(fingerPrint) || fingerPrint.Length != 64)
				throw new ArgumentException("No SHA256 fingerprint");

			return GetCert_By(fingerPrint);
		}

		/// <summary>
		/// Reads the certificate from the certificate store based on the certificate fingerprint SHA1 or SHA256. The reader can search the local certificate store for certificates in the user store ("MY").
		/// <para />Returns <see cref="NewAPI_Certificate.Null"/> if no certificate was found.<para />
		/// <para />Remember to call the Dispose method when working with the <see cref="NewAPI_Certificate"/> class or use <see langword="using"/>.<para />
		/// Сaution the object of the class contains external resources.<para />
		/// </summary>
		/// <param name="fingerPrint">Certificate fingerprint digest. Upper case.</param>
		static NewAPI_Certificate GetCert_By(string fingerPrint)
		{
			// Each lookup opens a new storage object. When nothing matches, this method neither
			// returns it nor disposes it.
			var certStore = GetOpenedCertStore();

			// One filter serves both digest lengths. Only the first selected certificate is used.
			certStore.Select("fingerprint:" + fingerPrint, false, 1);

			CertificateList certs = certStore.SelectedCertificates;
			if (certs.Count == 0)
				return NewAPI_Certificate.Null;

			// The storage is passed with canDisposeSource false. Disposing the result closes the
			// storage only if AllowDisposeSource was called first.
			return new NewAPI_Certificate(certs[0], certStore, false);
		}

		/// <summary>
		/// Opens the current user's MY store read-only, so nothing is written to it.
		/// </summary>
		static CertificateStorage GetOpenedCertStore()
		{
			CertificateStorage certStorage = new CertificateStorage();

			// We're opening the certificate store located in the current user's Local Certificate Store.
			certStorage.Open("system://currentuser@localhost/?store=MY&readonly=1");

			return certStorage;
		}
	}
}
