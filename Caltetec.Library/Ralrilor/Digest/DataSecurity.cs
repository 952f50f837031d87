/*
 * Encrypts and decrypts strings with Windows DPAPI for the current user, using entropy derived
 * from this machine's computer code for a given product name. Each public call first recomputes
 * the shared static _entropy from the product name through AUtils. Decryption therefore succeeds
 * only with the same product name, user and machine account. DecryptString returns an empty string
 * on any failure, and the private Protect and Unprotect use whatever entropy the last public call
 * set.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralrilor.Digest
{
    public class DataSecurity
    {
        private static byte[] _entropy;

        private static void InitializeEntropy(string code)
        {
            // The entropy is the UTF-16 bytes of the signed hex form of the computer code. For
            // example, 16 hash bytes plus 2 checksum bytes print as 36 digits and 8 dashes, which
            // is 44 characters or 88 bytes.
            _entropy = Encoding.Unicode.GetBytes(AUtils.CodeToString(AUtils.GetCompCode(AUtils.ProductStringToCode(code))));
        }

        public static String EncryptString(String input, string productName)
        {
            InitializeEntropy(productName);
            // The input is encoded as UTF-16 before protection, and the ciphertext is returned as
            // Base64.
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(input), _entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        public static String DecryptString(String encryptedData, string productName)
        {
            try
            {
                InitializeEntropy(productName);
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), _entropy, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                // Malformed Base64, a wrong product name and a different user all land here, so
                // callers cannot tell a failure from an empty plaintext.
                return ""; 
            }
        }

        private byte[] Protect(byte[] data)
        {
            try
            {
                return ProtectedData.Protect(data, _entropy, DataProtectionScope.CurrentUser);
            }
            catch
            {
                return null;
            }
        }

        private byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, _entropy, DataProtectionScope.CurrentUser);
            }
            catch
            {
                return null;
            }
        }
    }
}
