using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Sifrovani hesel ukladanych do databaze (heslo PFX archivacni ulohy): AES-GCM s nahodnym klicem uzivatele
    /// v %LOCALAPPDATA%\Renbera\PDFSigner+ (sluzba archivace bezi pod stejnym uzivatelem)
    /// </summary>
    public static class SecureIt
    {
        /// <summary>
        /// The key is created on first use as 32 random bytes (AES-256) and then reused. Losing or
        /// replacing the file makes every stored value undecryptable.
        /// </summary>
        static byte[] Key()
        {
            string file = Helper_Paths.Get_AppDataPath("secureit.key");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, RandomNumberGenerator.GetBytes(32));
            }
            return File.ReadAllBytes(file);
        }

        public static string EncryptString(this SecureString input)
        {
            byte[] plain = Encoding.UTF8.GetBytes(input.ToInsecureString());
            // Layout: 12-byte nonce, 16-byte tag, then ciphertext as long as the UTF-8 plaintext.
            // For example, 5 bytes become 33 bytes before Base64.
            byte[] data = new byte[12 + 16 + plain.Length];
            // A new random nonce on each call, so the same password encrypts to a different string
            // every time.
            RandomNumberGenerator.Fill(data.AsSpan(0, 12));
            using (var aes = new AesGcm(Key(), 16))
                aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
            return Convert.ToBase64String(data);
        }

        public static SecureString DecryptString(this string encryptedData)
        {
            byte[] data = Convert.FromBase64String(encryptedData);
            // Input under 28 bytes makes the length negative and throws. A different key or
            // altered data fails the tag check in Decrypt and throws.
            byte[] plain = new byte[data.Length - 28];
            using (var aes = new AesGcm(Key(), 16))
                aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);

            var ret = new SecureString();
            foreach (char c in Encoding.UTF8.GetString(plain))
                ret.AppendChar(c);
            // Read-only, so callers cannot append to the decrypted value.
            ret.MakeReadOnly();
            return ret;
        }

        public static string ToInsecureString(this SecureString input)
        {
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Only the unmanaged copy is zeroed; the returned string stays in managed memory.
                Marshal.ZeroFreeBSTR(ptr);
            }
        }
    }
}
