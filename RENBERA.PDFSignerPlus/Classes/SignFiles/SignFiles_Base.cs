/*
 * Static helpers for the signing classes. One turns a configured extension into a form that starts
 * with a dot, falling back to a default. The other deletes a set of files and ignores each
 * failure, so one locked or missing file does not stop the rest.
 */
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles
{
    /// <summary>
    /// Base functions for sign
    /// </summary>
    class SignFiles_Base
    {
        //-------------------------------------------------------------------------------------
        public static string Helper_GetExtension(string extension, string defaultExt)
        {
            if (string.IsNullOrEmpty(extension))
            {
                if (!string.IsNullOrEmpty(defaultExt))
                    return defaultExt;

                // When both values are empty the result is a bare "." rather than an empty string.
                return ".";
            }

            if (extension[0] == '.')
                return extension;

            // For example, "p7m" becomes ".p7m", while ".p7m" is returned unchanged.
            return "." + extension;
        }

        //-------------------------------------------------------------------------------------
        public static void Helper_DeleteFiles_HandleEx(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch { }
            }
        }
    }
}
