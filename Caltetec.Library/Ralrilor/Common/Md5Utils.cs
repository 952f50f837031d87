/*
 * Computes MD5 digests of strings, taken from their UTF-8 bytes, and of file contents, each as 32
 * uppercase hex characters, and compares them ignoring case. Compare and CheckString go through
 * GetMD5FromString. CheckFile tests that the file exists before calling GetMD5, so a missing file
 * gives false there instead of the ArgumentException that GetMD5 throws.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Ralrilor.Common
{
    public static class Md5Utils
    {
        public static bool Compare(string str1, string str2)
        {
            return GetMD5FromString(str1).Equals(GetMD5FromString(str2), StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool CheckString(String Data, String hash)
        {
            // A null hash throws NullReferenceException here, because Equals is called on it.
            return hash.Equals(GetMD5FromString(Data), StringComparison.InvariantCultureIgnoreCase);
        }

        public static String GetMD5FromString(String Data)
        {
            MD5 md = new MD5CryptoServiceProvider();
            byte[] md5Hash = md.ComputeHash(Encoding.UTF8.GetBytes(Data));
            StringBuilder sb = new StringBuilder(32);

            foreach (byte c in md5Hash)
            {
                // Each byte becomes two uppercase hex digits, so the 16 digest bytes give 32
                // characters, and the later ToUpper leaves them unchanged.
                sb.Append(c.ToString("X2"));
            }
            return sb.ToString().ToUpper();
        }
        public static String GetMD5(String fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("The 'filename' parameter cannot be null.");
            }

            if (!File.Exists(fileName))
            {
                throw new ArgumentException(
                    String.Format("Filename '{0}' does not exist.", fileName));
            }

            // FileShare.Read lets other readers keep the file open while it is hashed.
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                MD5 md = new MD5CryptoServiceProvider();
                byte[] md5Hash = md.ComputeHash(fs);
                var sb = new StringBuilder(32);

                foreach (byte c in md5Hash)
                {
                    sb.Append(c.ToString("X2"));
                }
                return sb.ToString().ToUpper();
            }
        }
        public static bool CheckFile(string filePath, string hash)
        {
            if (!File.Exists(filePath)) return false;
            return hash.Equals(GetMD5(filePath), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
