/*
 * Reports which files in a fixed list of embedded fonts (TrueType and .ufm pairs under
 * EmbeddedFonts) are missing beneath the assembly root folder. It returns their relative paths,
 * and an empty list means all eight exist.
 */
using RENBERA.Shared.Helpers;
using System.Collections.Generic;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    class AppIntegrityValidator
    {
        public List<string> CheckMissingFiles()
        {
            List<string> ret = new List<string>();
            foreach (string fileToCheck in FilesToCheck())
            {
                if (!File.Exists(FileHelper.Get_FilePath_AssemblyRoot(fileToCheck)))
                {
                    ret.Add(fileToCheck);
                }
            }

            return ret;
        }

        List<string> FilesToCheck()
        {
            // Paths are relative and use backslashes. Adding an entry here is enough to have it
            // checked.
            return new List<string>() {@"EmbeddedFonts\Helvetica_bold.ttf", @"EmbeddedFonts\Helvetica_bold.ufm", @"EmbeddedFonts\Helvetica_bold_Oblique.ttf", @"EmbeddedFonts\Helvetica_bold_Oblique.ufm", @"EmbeddedFonts\Helvetica_Oblique.ttf", @"EmbeddedFonts\Helvetica_Oblique.ufm", @"EmbeddedFonts\HelveticaH.ttf", @"EmbeddedFonts\HelveticaH.ufm" };
        }
    }
}
