using System.Text.RegularExpressions;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Kontrola zapisu OID (tečkami oddělená čísla, první oblouk 0-2, aspoň dva oblouky)
    /// </summary>
    public static class OIDHelper
    {
        private static readonly Regex _oidFormat = new Regex(@"^[0-2](\.(0|[1-9][0-9]*))+$");

        /// <summary>
        /// Null gives false. "1.2.840" and "0.0" pass; "3.1", "1.02" and a lone "1" fail.
        /// </summary>
        public static bool IsValidFormat(string oid)
        {
            return oid != null && _oidFormat.IsMatch(oid);
        }
    }
}
