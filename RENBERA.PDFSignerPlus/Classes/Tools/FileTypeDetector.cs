using RENBERA.Shared.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Typ souboru pro podepisovani: PDF podle obsahu (hlavicka %PDF-), dokument (Word, RTF, ODT) podle pripony
    /// </summary>
    public class FileTypeDetector
    {
        public enum FileType
        {
            PDF,
            Doc,
            Other,
        }

        static readonly string[] DocExtensions = { ".doc", ".docx", ".docm", ".dot", ".dotx", ".rtf", ".odt" };

        public static FileTypeDetector Default { get; } = new FileTypeDetector();

        public FileType Get_FileType(string path)
        {
            // Only the first five bytes are read. A shorter file leaves zeros, so it never matches
            // "%PDF-".
            byte[] head = new byte[5];
            using (FileStream fs = FileHelper.Get_FileReadOnlyStream(path))
            {
                fs.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);
            }

            // Content wins over extension, so a ".doc" file starting with "%PDF-" counts as PDF.
            if (Encoding.ASCII.GetString(head) == "%PDF-")
                return FileType.PDF;

            // Word, RTF and ODT are recognised by extension only, case-insensitively.
            return DocExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase) ? FileType.Doc : FileType.Other;
        }
    }
}
