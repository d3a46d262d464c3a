/*
 * Provides string extension methods that encrypt text to Base64 and back with Rijndael in CBC
 * mode. Both methods derive the same 32-byte key from ph and sk with Rfc2898DeriveBytes and use
 * the ASCII bytes of iv as the initialization vector, so Decrypt only reverses output that Encrypt
 * made with the same three fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ralsanex.Olx.Core.Encoding
{
    public static class CryptoExtensions
    {
        private static readonly string ph = "__PASS__";
        private static readonly string sk = "__SALT__";
        private static readonly string iv = "__IV_PLACEHOLDER";

        public static string Encrypt(this string plain)
        {
            var plainBytes = new UTF8Encoding().GetBytes(plain);
            var pdb = new Rfc2898DeriveBytes(ph, System.Text.Encoding.ASCII.GetBytes(sk));
            var keyBytes = pdb.GetBytes(32);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, System.Text.Encoding.ASCII.GetBytes(iv));
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                    // FlushFinalBlock must run before ToArray so that the last zero-padded block
                    // is in the stream; reading the array first would leave that block out.
                    cryptoStream.FlushFinalBlock();
                    var cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                    memoryStream.Close();
                    return Convert.ToBase64String(cipherTextBytes);
                }
            }
        }

        public static string Decrypt(this string encrypted)
        {
            var cipherTextBytes = Convert.FromBase64String(encrypted);
            var pdb = new Rfc2898DeriveBytes(ph, System.Text.Encoding.ASCII.GetBytes(sk));
            var keyBytes = pdb.GetBytes(32);
            var encryptor = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None }.CreateDecryptor(keyBytes, System.Text.Encoding.ASCII.GetBytes(iv));
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Read);
            var t = new byte[cipherTextBytes.Length];
            // Reads as many bytes as the ciphertext holds. Since no padding is removed, the output
            // is the padded plaintext: 5 UTF-8 bytes encrypt to one 16-byte block and decrypt to
            // those 5 bytes followed by 11 zero bytes.
            var n = cryptoStream.ReadAtLeast(t, t.Length, false);
            memoryStream.Close();
            cryptoStream.Close();
            // Cutting trailing NUL characters removes the zero padding that Encrypt added, and
            // also any NUL characters that ended the original text.
            return System.Text.Encoding.UTF8.GetString(t, 0, n).TrimEnd("\0".ToCharArray());
        }
    }
}
