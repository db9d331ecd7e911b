/*
 * Encrypts and decrypts password strings with AES in CBC mode with PKCS7 padding, using a key and
 * IV fixed in the class. Because neither ever changes, the same text always encrypts to the same
 * base64 string. That lets an encrypted password be compared directly with a stored one.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace dorteRo.BO
{
    /// <summary> 密碼加解密: AES-128-CBC, 固定金鑰與 IV, 同一明文得同一密文 (可在 SQL 中比對) </summary>
    public class Security
    {
        /// <summary>
        /// Each string is 16 ASCII characters. That gives a 16-byte key, so AES-128, and the
        /// 16-byte IV that AES's block size requires.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("eAIMobileKey2014");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("eAIMobileIV-2014");

        public static string Encryptor(string text)
        {
            using (Aes aes = Create())
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                // A null text throws here, and unlike in Decryptor nothing catches it.
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decryptor(string text)
        {
            try
            {
                using (Aes aes = Create())
                using (ICryptoTransform transform = aes.CreateDecryptor())
                {
                    // Invalid base64 and bad padding both throw and reach the catch below.
                    byte[] data = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                // 不是本系統加密的字串: 不符合任何密碼
                return null;
            }
        }

        private static Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
