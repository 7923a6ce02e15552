using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Utils
{
    /// <summary>
    /// Soubory dodávané s aplikací (složka files\)
    /// </summary>
    public static class Helper_Folder_Files
    {
        /// <summary>
        /// Důvěryhodný seznam ČR (formát https://tsl.gov.cz/publ/TSL-CZ.xml)
        /// </summary>
        public static string Get_File_TSL_CZ()
        {
            // Resolved against the assembly folder, not the current directory.
            return FileHelper.Get_FilePath_AssemblyRoot(@"files\TSL-CZ.xml");
        }
    }
}
