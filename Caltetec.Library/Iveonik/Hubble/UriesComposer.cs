using System;
using System.Collections.Generic;
using System.Text;

namespace Iveonik.Hubble
{
    public static class UriesComposer
    {
        public static string FormDbIndexUri(string scheme, string storageUri)
        {
            return string.Format("{0}://{1}", scheme, storageUri);
        }

        public static string GetScheme(string DbIndexUri, out string storageUri)
        {
            int index = DbIndexUri.IndexOf("://", 0);
            storageUri = DbIndexUri.Substring(index + 3);
            return DbIndexUri.Substring(0, index);
        }

        public static string GetScheme(string DbIndexUri)
        {
            int index = DbIndexUri.IndexOf("://", 0);
            return DbIndexUri.Substring(0, index);
        }

        public static string GetStorageUri(string DbIndexUri)
        {
            int index = DbIndexUri.IndexOf("://", 0);
            return DbIndexUri.Substring(index + 3);
        }

        /// <summary>
        /// Each sub-storage is bracketed, then the credentials follow: ["x","y"], "u", "p" gives
        /// "[x][y]user=u;password=p".
        /// </summary>
        public static string FormConnectionString(IEnumerable<string> subStorages,
           string userName, string password)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string storage in subStorages)
            {
                sb.Append(string.Format("[{0}]", storage));
            }
            sb.Append(string.Format("user={0};", userName));
            sb.Append(string.Format("password={0}", password));

            return sb.ToString();
        }

        /// <summary>
        /// For example "T" and "N" give "T::N".
        /// </summary>
        public static string FormConnectorsKey(string typeId, string name)
        {
            return string.Format("{0}::{1}", typeId, name);
        }
    }
}
