using System;
using System.Security.Cryptography;
using System.Text;

namespace RENBERA.PDFSignerPlus.Utils
{
    public static class Other
    {
        /// <summary>
        /// Jmeno pojmenovaneho mutexu: guid, pripadne s otiskem slozky programu a slozky dat uzivatele (databaze, nastaveni)
        /// </summary>
        public static string CreateMutexName(bool applicationFolderDependency, string guid, bool separateDBAndLang)
        {
            string name = guid;
            if (applicationFolderDependency)
                name += "_" + Hash(AppContext.BaseDirectory);
            if (separateDBAndLang)
                name += "_" + Hash(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            return name;
        }

        static string Hash(string text)
        {
            // The path is lower-cased so case-only differences give one name. The result is the
            // first 16 uppercase hex characters (8 bytes) of the SHA-256, e.g. guid + "_" + 16
            // chars per dependency.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToLowerInvariant()))).Substring(0, 16);
        }
    }
}
