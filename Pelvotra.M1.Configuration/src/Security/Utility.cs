using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Pelvotra.M1.Security
{
    /// <summary>
    /// Symmetric encryption of the secrets kept in the config files (dbpassword, ...).
    /// Callers pass the Configuration.Constants.Rij* values.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Encrypts sPlainText with Rijndael (CBC); the key is derived from the pass phrase and salt
        /// with the hash algorithm and iterations given. Returns base64 text.
        /// </summary>
        public static string EncryptRij(string sPlainText, string sPassPhrase, string sSaltValue, string sHashAlgorithm, int nPasswordIterations, string sInitVector, int nKeySize)
        {
            byte[] arrPlain = Encoding.UTF8.GetBytes(sPlainText);
            using (ICryptoTransform encryptor = CreateCipher(sPassPhrase, sSaltValue, sHashAlgorithm, nPasswordIterations, sInitVector, nKeySize).CreateEncryptor())
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(arrPlain, 0, arrPlain.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Decrypts the base64 text written by EncryptRij with the same key values.
        /// </summary>
        public static string DecryptRij(string sCipherText, string sPassPhrase, string sSaltValue, string sHashAlgorithm, int nPasswordIterations, string sInitVector, int nKeySize)
        {
            byte[] arrCipher = Convert.FromBase64String(sCipherText);
            using (ICryptoTransform decryptor = CreateCipher(sPassPhrase, sSaltValue, sHashAlgorithm, nPasswordIterations, sInitVector, nKeySize).CreateDecryptor())
            using (MemoryStream ms = new MemoryStream(arrCipher))
            using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(cs, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static RijndaelManaged CreateCipher(string sPassPhrase, string sSaltValue, string sHashAlgorithm, int nPasswordIterations, string sInitVector, int nKeySize)
        {
            PasswordDeriveBytes password = new PasswordDeriveBytes(sPassPhrase, Encoding.ASCII.GetBytes(sSaltValue), sHashAlgorithm, nPasswordIterations);
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Mode = CipherMode.CBC;
            cipher.Key = password.GetBytes(nKeySize / 8);
            cipher.IV = Encoding.ASCII.GetBytes(sInitVector);
            return cipher;
        }
    }
}
