using System.Collections.Generic;

namespace Ralrilor.Common
{
    /// <summary>Identifiers of the products registered under the company's registry key.</summary>
    public static class ProductsID
    {
        /// <summary>Product codes as stored in the products' Pcode registry value.</summary>
        public enum ProductsActivationID
        {
            /// <summary>
            /// Numbers as stored in the Pcode registry value; Product maps them to these names.
            /// </summary>
            CaltetecDesktop = 1,
            CaltetecBrowser = 2
        }

        /// <summary>
        /// Same text as the enum member names, so an activation ID and a product ID read alike.
        /// </summary>
        public const string CaltetecDesktop = "CaltetecDesktop";
        public const string CaltetecBrowser = "CaltetecBrowser";

        public static IEnumerable<string> ProductsIDList
        {
            // A new array on each call; Product probes its Components subkey with these IDs.
            get { return new string[] { CaltetecDesktop, CaltetecBrowser }; }
        }
    }
}
