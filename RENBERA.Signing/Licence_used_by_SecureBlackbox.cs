using RENBERA.Shared.Helpers;
using SBUtils;

namespace RENBERA.Signing
{
	/// <summary>
	/// License for <see href="https://www.nsoftware.com/secureblackbox/">Secure Black Box</see>.
	/// </summary>
	public static class Licence
	{
		/// <summary>
		/// Hands the key straight to the library's global setter with no checks here.
		/// </summary>
		public static void SetLicence(string licenceKey) => SBUtils.__Global.SetLicenseKey(licenceKey);
	}
}
