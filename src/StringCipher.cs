/*
 * Turns a string into one Base64 text that holds a fresh 16-byte salt, a fresh 16-byte IV and the
 * AES-CBC cipher text, and turns that text back into the string. Encrypt and Decrypt share this
 * layout and CreateAes, which derives a 32-byte key from the fixed pass phrase and the salt, so
 * Decrypt can only read text laid out the way Encrypt writes it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dorvoza
{
    /// <summary>
    /// Encrypts the passwords and tokens that the settings files keep (AES with a key derived from a
    /// pass phrase and a random salt; salt, IV and cipher text in one Base64 text).
    /// The pass phrase is a placeholder, as Serializable's SECRET_KEY is.
    /// </summary>
    public static class StringCipher
    {
        private const string PASS_PHRASE = "YOUR_SECRET_KEY";
        private const int SALT_SIZE = 16;
        private const int IV_SIZE = 16;
        /// <summary>
        /// 32 key bytes select AES-256.
        /// </summary>
        private const int KEY_SIZE = 32;
        private const int ITERATIONS = 1000;

        public static string Encrypt(string plainText)
        {
            // A new salt and IV on each call make the same plain text encrypt to a different text
            // every time.
            var salt = RandomBytes(SALT_SIZE);
            var iv = RandomBytes(IV_SIZE);
            using (var aes = CreateAes(salt, iv))
            using (var output = new MemoryStream())
            {
                // Salt and IV are stored unencrypted ahead of the cipher text; Decrypt takes them
                // back from offsets 0 and 16.
                output.Write(salt, 0, salt.Length);
                output.Write(iv, 0, iv.Length);
                // Disposing the CryptoStream writes the final padded block into output. ToArray
                // must therefore run after this block closes, and it still works on the closed
                // MemoryStream.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                // Example: 5 plain bytes pad to one 16-byte block, so 16 + 16 + 16 = 48 bytes
                // become 64 Base64 characters.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            // Input shorter than 32 decoded bytes makes the Array.Copy calls below throw.
            var all = Convert.FromBase64String(cipherText);
            var salt = new byte[SALT_SIZE];
            var iv = new byte[IV_SIZE];
            Array.Copy(all, 0, salt, 0, SALT_SIZE);
            Array.Copy(all, SALT_SIZE, iv, 0, IV_SIZE);
            using (var aes = CreateAes(salt, iv))
            using (var input = new MemoryStream(all, SALT_SIZE + IV_SIZE, all.Length - SALT_SIZE - IV_SIZE))
            using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(byte[] salt, byte[] iv)
        {
            var aes = Aes.Create();
            // The same pass phrase and salt always give the same key, which is why the salt
            // travels with the text.
            using (var derive = new Rfc2898DeriveBytes(PASS_PHRASE, salt, ITERATIONS))
            {
                aes.Key = derive.GetBytes(KEY_SIZE);
            }
            aes.IV = iv;
            // Mode and padding must match on both sides; PKCS7 fills the last block up to 16
            // bytes.
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        private static byte[] RandomBytes(int size)
        {
            var bytes = new byte[size];
            // Uses a cryptographic generator, not System.Random.
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
