/*
 * Encrypts strings to Base64 text and back with TripleDES in ECB mode and PKCS7 padding, keyed by
 * the MD5 hash of the key field. Encrypt and Decrypt each build the same cipher settings on their
 * own, so any change to key, mode or padding must be made in both.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace RenbeLia.MBN {
    public class Crypto {

        /// <summary>
        /// Hashed with MD5 on every call to give the 16-byte TripleDES key; text encrypted under
        /// one value cannot be read back under another.
        /// </summary>
        protected static string key = "YOUR_ENCRYPTION_KEY_HERE";

        /// <summary>
        /// Padding always adds at least one 8-byte block, so Encrypt("") gives 8 cipher bytes,
        /// which is 12 Base64 characters.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                {
                    tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                    tdes.Mode = CipherMode.ECB;
                    tdes.Padding = PaddingMode.PKCS7;

                    using (ICryptoTransform crypto = tdes.CreateEncryptor())
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        byte[] transform = crypto.TransformFinalBlock(bytes, 0, bytes.Length);
                        return Convert.ToBase64String(transform, 0, transform.Length);
                    }
                }
            }
        }

        public static string Decrypt(string cipher)
        {
            // Empty input returns empty text without decrypting; a null cipher throws here because
            // Equals is called on it.
            if(cipher.Equals(string.Empty))
            {
                return string.Empty;
            }

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                {
                    tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                    tdes.Mode = CipherMode.ECB;
                    tdes.Padding = PaddingMode.PKCS7;

                    using (ICryptoTransform crypto = tdes.CreateDecryptor())
                    {
                        byte[] bytes = Convert.FromBase64String(cipher);
                        byte[] transform = crypto.TransformFinalBlock(bytes, 0, bytes.Length);
                        return Encoding.UTF8.GetString(transform);
                    }
                }
            }
        }
    }
}
