/*
 * Encrypts and decrypts text with AES under a key made from any string. The SHA-256 hash of the
 * string's UTF-8 bytes gives a 32-byte key, so AES-256 is used. Encrypt puts the fresh IV that
 * Aes.Create makes in front of the ciphertext and Base64-encodes both, and Decrypt undoes these
 * steps in reverse order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ELLEDEX.Framework.Utils
{
    /// <summary>
    /// Symmetric encryption keyed by a string: AES with the SHA-256 of the key, a new IV ahead of each
    /// encrypted text, the whole in Base64.
    /// </summary>
    public static class Encryption
    {
        public static string Encrypt(string text, string key)
        {
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] encrypted = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // The output is the IV followed by the ciphertext: "abc" pads to one 16-byte
                // block, so 16 + 16 = 32 bytes, which is 44 Base64 characters.
                byte[] result = new byte[aes.IV.Length + encrypted.Length];
                aes.IV.CopyTo(result, 0);
                encrypted.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(key))
            {
                // A block size of 128 bits gives 16 bytes, matching the IV that Encrypt wrote;
                // input shorter than that makes Array.Copy throw.
                int ivLength = aes.BlockSize / 8;
                byte[] iv = new byte[ivLength];
                Array.Copy(data, iv, ivLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength));
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
