// Stand-in for the MimeTypeMap.List package (not available here): MIME types of a file extension, handing on to MimeTypes.
using System.Collections.Generic;

namespace MimeTypeMap.List
{
    public static class MimeTypeMap
    {
        /// <summary>MIME typy pro příponu (".pdf" i "pdf"); prázdný seznam, když je přípona neznámá.</summary>
        public static List<string> GetMimeType(string extension)
        {
            var result = new List<string>();
            if (Data.MimeTypes.TryGetMimeType("." + (extension ?? "").TrimStart('.'), out string mimeType))
            {
                result.Add(mimeType);
            }
            return result;
        }
    }
}
