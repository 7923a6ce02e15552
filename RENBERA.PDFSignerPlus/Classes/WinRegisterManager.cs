using RENBERA.Shared.Helpers;
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;

namespace RENBERA.PDFSignerPlus.Classes
{
    /// <summary>
    /// Údaje instalace (datum instalace pro trial). Na Windows v registru; zde jako soubor
    /// register.cfg (JSON Register_AppData) v %LOCALAPPDATA%\Renbera\PDFSigner+, zapsaný při prvním spuštění.
    /// </summary>
    public class WinRegisterManager
    {
        public static WinRegisterManager Current { get; } = new WinRegisterManager();

        public Register_AppData Get_Configuration()
        {
            string file = Helper_Paths.Get_AppDataPath("register.cfg");
            var json = new JsonHelper(false);
            if (File.Exists(file))
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return json.Deserialize<Register_AppData>(fs);
                }
            }

            var data = new Register_AppData() { InstallDateUTC = DateTime.UtcNow };
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                json.Serialize(fs, data);
            }
            return data;
        }
    }
}
