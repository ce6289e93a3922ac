using System;
using System.Security.Cryptography;
using System.Text;

namespace ws.velbeto.com.models
{
    /// <summary>
    /// Hashing and password encryption for stored entries.
    /// </summary>
    public class crypto
    {
        public static string hashForElsString(string text)
        {
            return ioClasses.WsEncryption.hashSha256string(text);
        }

        // Key and IV come from the passphrase alone, so the same text gives the same cipher text:
        // CheckLogin compares stored and given passwords by term.
        public static string EncryptString(string text, string passphrase)
        {
            using (Aes aes = CreateAes(passphrase))
            {
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
            }
        }

        public static string DecryptString(string text, string passphrase)
        {
            using (Aes aes = CreateAes(passphrase))
            {
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV));
            }
        }

        private static Aes CreateAes(string passphrase)
        {
            Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(passphrase));
            aes.IV = SHA256.HashData(aes.Key).AsSpan(0, 16).ToArray();
            return aes;
        }
    }
}
