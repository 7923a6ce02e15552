using RENBERA.Shared.Helpers;
using System.IO;

namespace RENBERA.PDFSignerPlus.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Certifikát CA licencí RENBERA (PEM). Samopodepsaný, soukromý klíč byl po vytvoření zahozen.
        /// </summary>
        internal static byte[] RenberaLicCA => Get("RENBERA.PDFSignerPlus.Properties.RenberaLicCA.pem");

        static byte[] Get(string name)
        {
            // The manifest name is case-sensitive and must match the embedded file's full resource
            // name exactly.
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream(name))
            {
                return StreamHelper.ArrayFromStream(s);
            }
        }
    }
}
