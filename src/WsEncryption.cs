/*
 * Hashes the text's UTF-8 bytes with SHA-256 and returns the 32-byte digest as 64 lowercase hex
 * characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ioClasses
{
    public class WsEncryption
    {
        // SHA-256 as lowercase hex
        public static string hashSha256string(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
