using System;

namespace RENBERA.PDFSignerPlus.Console
{
    /// <summary>
    /// Chyba podepisovani z prikazove radky (certifikat, profil)
    /// </summary>
    public class SignFileException : Exception
    {
        public SignFileException(string message)
            : base(message)
        {
        }
    }
}
