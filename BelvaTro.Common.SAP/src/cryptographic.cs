/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a key derived from a passphrase
 * by PBKDF2 (Rfc2898DeriveBytes). Encrypt returns the ciphertext as Base64 and Decrypt accepts it
 * in that form. Decrypt recovers only text that Encrypt produced with the same passphrase, salt,
 * iteration count, initialization vector and key size. The class keeps no state between calls.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace BelvaTro.Common.SAP
{
    static public class cryptographic
    {
        #region Metodi di cifratura
        /// <summary>
        /// keySize is in bits and must be a legal Rijndael key size (128, 192 or 256); initVector
        /// must give 16 ASCII bytes to match the default 128-bit block size, or CreateEncryptor
        /// throws.
        /// </summary>
        static public string Encrypt(string plainText, string passPhrase, string saltValue, int passwordIterations, string initVector, int keySize)
        {
            byte[] initVectorBytes = null;
            initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = null;
            saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] plainTextBytes = null;
            plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            Rfc2898DeriveBytes password = null;
            password = new Rfc2898DeriveBytes(passPhrase, saltValueBytes, passwordIterations);
            byte[] keyBytes = null;
            // Converts bits to bytes: a keySize of 256 asks PBKDF2 for 32 key bytes.
            keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged symmetricKey = null;
            symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform encryptor = null;
            encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            MemoryStream memoryStream = null;
            memoryStream = new MemoryStream();
            CryptoStream cryptoStream = null;
            cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Writes the final block with the default PKCS7 padding; without this, ToArray would
            // miss that block. Example: 5 UTF-8 bytes pad to one 16-byte block, which Base64 turns
            // into 24 characters.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = null;
            cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            string cipherText = null;
            cipherText = Convert.ToBase64String(cipherTextBytes);
            return cipherText;
        }
        static public string Decrypt(string cipherText, string passPhrase, string saltValue, int passwordIterations, string initVector, int keySize)
        {

            byte[] initVectorBytes = null;
            initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = null;
            saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            byte[] cipherTextBytes = null;
            // Throws FormatException if cipherText is not valid Base64.
            cipherTextBytes = Convert.FromBase64String(cipherText);
            Rfc2898DeriveBytes password = null;
            password = new Rfc2898DeriveBytes(passPhrase, saltValueBytes, passwordIterations);
            byte[] keyBytes = null;
            keyBytes = password.GetBytes(keySize / 8);
            RijndaelManaged symmetricKey = null;
            symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            ICryptoTransform decryptor = null;
            decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
            MemoryStream memoryStream = null;
            memoryStream = new MemoryStream(cipherTextBytes);
            CryptoStream cryptoStream = null;
            cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            byte[] plainTextBytes = null;
            // Padding removal makes the plaintext shorter than the ciphertext, so this buffer can
            // hold all of it; decryptedByteCount then trims the result to the bytes actually read.
            plainTextBytes = new byte[cipherTextBytes.Length + 1];
            int decryptedByteCount = 0;
            decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();
            string plainText = null;
            plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            return plainText;
        }
        #endregion
    }

}
