using System;
using System.Security.Cryptography;
using System.Text;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Protects short strings with the Windows data protection API (ProtectedData); the result is
    /// Base64 text. The entropy must be the same for Encrypt and Decrypt.
    /// </summary>
    public static class DPAPI
    {
        /// <summary>
        /// UserKey: only the same user can decrypt. LocalMachine: any user of this computer can.
        /// </summary>
        public enum KeyType
        {
            UserKey = 1,
            LocalMachine
        }

        public static string Encrypt(string plainText)
        {
            return Encrypt(KeyType.UserKey, plainText, null, null);
        }

        public static string Encrypt(KeyType keyType, string plainText, string entropy)
        {
            return Encrypt(keyType, plainText, entropy, null);
        }

        /// <summary>
        /// ProtectedData keeps no description, so the description is not stored.
        /// </summary>
        public static string Encrypt(KeyType keyType, string plainText, string entropy, string description)
        {
            if (plainText == null) plainText = string.Empty;
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), EntropyBytes(entropy), Scope(keyType));
            return Convert.ToBase64String(cipher);
        }

        public static string Decrypt(string cipherText)
        {
            string description;
            return Decrypt(cipherText, null, out description);
        }

        /// <summary>
        /// Tries the user key, then the machine key; throws CryptographicException when neither
        /// (or another entropy) protected the text.
        /// </summary>
        public static string Decrypt(string cipherText, string entropy, out string description)
        {
            description = string.Empty;
            byte[] cipher = Convert.FromBase64String(cipherText);
            byte[] plain;
            try
            {
                plain = ProtectedData.Unprotect(cipher, EntropyBytes(entropy), DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                plain = ProtectedData.Unprotect(cipher, EntropyBytes(entropy), DataProtectionScope.LocalMachine);
            }
            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] EntropyBytes(string entropy)
        {
            return string.IsNullOrEmpty(entropy) ? null : Encoding.UTF8.GetBytes(entropy);
        }

        private static DataProtectionScope Scope(KeyType keyType)
        {
            return keyType == KeyType.LocalMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }
    }
}
