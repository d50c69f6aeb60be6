using System;
using System.Security.Cryptography;
using System.Text;

namespace BelvaTro.Common
{
    public static class EncryptionUtils
    {
        /// <summary>
        /// Cifra il testo (UTF-8) con AES-256 CBC, chiave SHA-256 e vettore MD5 della chiave data;
        /// risultato in Base64. Stesso testo e chiave danno sempre lo stesso risultato.
        /// </summary>
        public static string EncryptString(string testo, string chiave)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                byte[] k = Encoding.UTF8.GetBytes(chiave);
                aes.Key = sha.ComputeHash(k);
                aes.IV = md5.ComputeHash(k);
                byte[] dati = Encoding.UTF8.GetBytes(testo);
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    return Convert.ToBase64String(enc.TransformFinalBlock(dati, 0, dati.Length));
            }
        }
    }
}
