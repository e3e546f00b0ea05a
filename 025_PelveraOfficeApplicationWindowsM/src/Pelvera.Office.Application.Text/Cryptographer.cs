using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pelvera.Office.Application.Text
{
    /// <summary>
    /// Encrypts text with Rijndael (AES, CBC): the key is derived from a pass phrase and salt
    /// (PBKDF2 with the given iterations and key size in bits), the IV is the ASCII bytes of initVector
    /// (16 characters). The cipher text is Base64.
    /// </summary>
    public static class Cryptographer
    {
        public static string RijndaelEncrypt(string plainText, string passPhrase, string saltValue, int passwordIterations, string initVector, int keySize)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            using (RijndaelManaged rijndael = Create(passPhrase, saltValue, passwordIterations, initVector, keySize))
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string RijndaelDecrypt(string cipherText, string passPhrase, string saltValue, int passwordIterations, string initVector, int keySize)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (RijndaelManaged rijndael = Create(passPhrase, saltValue, passwordIterations, initVector, keySize))
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static RijndaelManaged Create(string passPhrase, string saltValue, int passwordIterations, string initVector, int keySize)
        {
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), passwordIterations))
            {
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.PKCS7;
                rijndael.KeySize = keySize;
                rijndael.Key = key.GetBytes(keySize / 8);
                rijndael.IV = Encoding.ASCII.GetBytes(initVector);
                return rijndael;
            }
        }
    }
}
