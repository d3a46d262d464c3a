using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Ralsanex.Olx.Core.Encoding
{
    public static class CryptoExtensions
    {
        #region Properties

        private static readonly string ph = "PASSPHRASE_PLACEHOLDER"; // passphrase used to derive key
        private static readonly string sk = "SALT_PLACEHOLDER"; // salt key is used to derive key from passphrase
        private static readonly string iv = "IV_PLACEHOLDER16"; // iv must be 16 characters for AES

        #endregion

        #region Methods

        /// <summary>
        /// Uses the system default encoding and assumes string
        /// is in UTF-8. Encrypts the string and returns it as an
        /// text string using Base64 encoding. Use the Decrypt method
        /// to decrypt.
        /// </summary>
        /// <param name="plain">String to encrypt.</param>
        /// <returns>Encrypted and base64 encoded string.</returns>
        public static string Encrypt(this string plain)
        {
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(plain);
            byte[] keyBytes = new Rfc2898DeriveBytes(ph, System.Text.Encoding.ASCII.GetBytes(sk)).GetBytes(32);
            RijndaelManaged aesAlg = new RijndaelManaged
                {Mode = CipherMode.CBC, Padding = PaddingMode.Zeros, };
            
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(keyBytes, System.Text.Encoding.ASCII.GetBytes(iv));
            byte[] cipherBytes;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(plainBytes, 0, plainBytes.Length);
                    cs.FlushFinalBlock();
                    cipherBytes = ms.ToArray();
                    cs.Close();
                }
                ms.Close();
            }
            return Convert.ToBase64String(cipherBytes);
        }

        /// <summary>
        /// Decodes the Base64 text produced by the Encrypt method,
        /// decrypts it and returns the plain text assuming UTF-8.
        /// </summary>
        /// <param name="encrypted">String to decrypt.</param>
        /// <returns>Plain Text</returns>
        public static string Decrypt(this string encrypted)
        {
            byte[] cipherBytes = Convert.FromBase64String(encrypted);
            byte[] keyBytes = new Rfc2898DeriveBytes(ph, System.Text.Encoding.ASCII.GetBytes(sk)).GetBytes(32);
            RijndaelManaged aesAlg = new RijndaelManaged
                {Mode = CipherMode.CBC, Padding = PaddingMode.None, };

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(keyBytes, System.Text.Encoding.ASCII.GetBytes(iv));
            MemoryStream msDecrypt = new MemoryStream(cipherBytes);
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

            //this really just has to be as long as cipherBytes
            byte[] result = new byte[cipherBytes.Length];
            int bytesRead = csDecrypt.ReadAtLeast(result, result.Length, false);
            msDecrypt.Close();
            csDecrypt.Close();
            return System.Text.Encoding.UTF8.GetString(result, 0, bytesRead).TrimEnd("\0".ToCharArray());
        }
        #endregion
    }
}
