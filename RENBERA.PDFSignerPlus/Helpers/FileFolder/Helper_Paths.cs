using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Helpers.FileFolder
{
    public static class Helper_Paths
    {
        /// <summary>
        /// Soubor nebo složka v datové složce aplikace %LOCALAPPDATA%\Renbera\PDFSigner+ (databáze, logy, údaje instalace)
        /// </summary>
        public static string Get_AppDataPath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renbera", "PDFSigner+", name);
        }

        /// <summary>
        /// Plné cesty souborů: přetažené složky se rozbalí na všechny soubory v nich (i v podsložkách)
        /// </summary>
        public static string[] GetAllFullFilePaths(string[] paths)
        {
            var files = new List<string>();
            foreach (string path in paths ?? new string[0])
            {
                if (Directory.Exists(path))
                    files.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories).OrderBy(x => x));
                else
                    files.Add(Path.GetFullPath(path));
            }
            return files.ToArray();
        }
    }
}
