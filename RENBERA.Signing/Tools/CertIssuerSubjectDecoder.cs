using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RENBERA.Signing.Tools
{
    public static class CertIssuerSubjectDecoder
    {
        /// <summary>
        /// Splits RDN string "/C=CZ/O=Org/CN=Name/2.5.4.65=Pseudonym" to (type, value) pairs.
        /// </summary>
        public static List<Tuple<string, string>> Decode(string rdn)
        {
            // Splits only at a '/' that starts a "type=" token, so slashes inside values survive.
            // "/C=CZ/O=A/B" gives (C,CZ),(O,A/B). A null input gives an empty list.
            return Regex.Split(rdn ?? string.Empty, @"/(?=[A-Za-z0-9.]+=)")
                .Where(x => x.Contains('='))
                .Select(x => Tuple.Create(x.Substring(0, x.IndexOf('=')), x.Substring(x.IndexOf('=') + 1)))
                .ToList();
        }
    }
}
