using System;
using System.Security.Cryptography;
using System.Text;

namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Protects short strings with the Windows data protection API under the current user's key;
    /// the result is Base64 text.
    /// </summary>
    public static class DPAPI
    {
        public static string Encrypt(string plainText)
        {
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }

        public static string Decrypt(string cipherText)
        {
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
