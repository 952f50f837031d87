/*
 * Reads product descriptions from the registry subkeys under a fixed products key and resolves
 * products and their plugins by name. ProductsManager is a single instance created on first use;
 * it enumerates the subkeys of RegKey once and builds a Product for each one. Each Product loads
 * its values from its own subkey, and resolves Parent and Plugins by calling back into
 * ProductsManager.Instance.WhoAmI. RegKey must be set before Instance is first read, because the
 * setter is ignored after that. ActiveProduct is a process-wide slot that can be filled only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Ralrilor.Common
{
    public class ProductsManager
    {
        public static RegistryKey RegKey
        {
            get{ return _regKey; }
            set{ if(_manager == null) _regKey = value; }
        }
        /// <summary>
        /// Defaults to HKEY_LOCAL_MACHINE, under which the products key is opened.
        /// </summary>
        private static RegistryKey _regKey = Registry.LocalMachine;

        private List<Product> _products = new List<Product>();
        private List<string> _componentsID = new List<string>();

        /// <summary>
        /// Runs only through Instance and reads the registry at that moment, so products registered
        /// later are not seen by this manager.
        /// </summary>
        private ProductsManager()
        {
            _products = GetInstalledSoftware(RegKey);
        }

        private static ProductsManager _manager = null;

        public static ProductsManager Instance
        {
            get
            {
                // Creates the manager on the first read and returns that same object afterwards.
                if (_manager != null) return _manager;
                _manager = new ProductsManager();
                return _manager;
            }
        }

        /// <summary>
        /// A linear search returns the first product whose name equals productId, ignoring case, or
        /// null when none matches or productId is null.
        /// </summary>
        public Product WhoAmI(string productId)
        {
            return FindProduct(productId, _products);
        }

        private List<Product> GetInstalledSoftware(RegistryKey registryKey)
        {
            List<Product> products = new List<Product>();
            const string productsKey = "SOFTWARE\\RalriLor Technologies GmbH";
            // If the products key is missing, OpenSubKey returns null and the loop that follows
            // throws NullReferenceException.
            using (var rk = registryKey.OpenSubKey(productsKey))
            {
                foreach (string skName in rk.GetSubKeyNames())
                {
                    // Each product gets the parent products key so it can open its own subkey by
                    // name.
                    products.Add(new Product(skName,rk));
                }
            }
            return products;
        }

        private Product FindProduct(string productId, List<Product> products)
        {
            foreach (var product in products)
            {
                if (product.ProductName.Equals(productId, StringComparison.OrdinalIgnoreCase)) return product;
            }
            return null;
        }
    }

    public class Product
    {
        public enum ProductRegistryValues
        {
            ActCode,
            ActLink,
            Directory,
            MainExeFilePath,
            Pcode,
            PipeVersion,
            Version,
            ParentID
        }

        #region ActiveProduct
        static Product _ActiveProduct = null;
        public static Product ActiveProduct
        {
            get
            {
                return _ActiveProduct;
            }
            set
            {
                // The first non-null assignment sticks and any later one throws; assigning null
                // while the slot is empty leaves it empty.
                if (_ActiveProduct == null)
                {
                    _ActiveProduct = value;
                    return;
                }
                throw new Exception("It is impossible to redefine active product");
            }
        }
        #endregion

        public Product ProductForActivation
        {
            get
            {
                // A plugin is activated through its parent product and any other product through
                // itself; the result is null if the parent name matches no product.
                return IsPlugin ? Parent : this;
            }
        }

        private readonly RegistryKey _baseProductsRegKey = null;

        private List<string> _pluginsID = new List<string>();
        private List<Product> _plugins = new List<Product>();

        private string _productName = null;
        private string _version = null;
        private string _automaticActivationUrl = null;
        private string _manualActivationUrl = null;
        private string _activationId =  null;

        private string _exeName = null;

        private Product _parent = null;
        private string _parentId = null;
        private bool _plugin = false;

        public Product(string name, RegistryKey regKey)
        {
            _baseProductsRegKey = regKey;
            _productName = name;
            // Opens the product's subkey read-only. If the subkey is missing it is null, every
            // value read gives null, and the Components lookup throws inside
            // FillProductProperties' catch, so all fields keep their defaults.
            using (var productRegKey = _baseProductsRegKey.OpenSubKey(_productName, false))
            {
                FillProductProperties(productRegKey);
            }
        }

        private void FillProductProperties(RegistryKey regKey)
        {
            // Every value is read through GetRegValue, which turns a missing value into null. Any
            // other exception is swallowed by the outer catch, leaving the fields not yet set at
            // their defaults.
            try
            {
                _exeName = GetRegValue(regKey, ProductRegistryValues.MainExeFilePath.ToString());
                try
                {
                    // Pcode is converted to an integer, cast to ProductsActivationID, and the
                    // enum's string form is stored. A non-numeric value makes Convert throw, and
                    // the inner catch keeps that from skipping the URL, version and parent reads
                    // below.
                    _activationId = ((ProductsID.ProductsActivationID) Convert.ToInt32((GetRegValue(regKey, ProductRegistryValues.Pcode.ToString())))).ToString();
                }
                catch { }
                
                _manualActivationUrl = GetRegValue(regKey, ProductRegistryValues.ActCode.ToString());
                _automaticActivationUrl = GetRegValue(regKey, ProductRegistryValues.ActLink.ToString());
                _version = GetRegValue(regKey, ProductRegistryValues.Version.ToString());

                var parentID = GetRegValue(regKey, ProductRegistryValues.ParentID.ToString());
                // Any ParentID value that is present, even an empty string, marks the product as a
                // plugin.
                if(parentID != null)
                {
                    _plugin = true;
                    _parentId = parentID;
                }

                // Plugins are listed as value names under a Components subkey, and that key is
                // closed once they are read.
                Microsoft.Win32.RegistryKey pk = regKey.OpenSubKey("Components");
                if (pk != null)
                {
                    _pluginsID.AddRange(GetPluginsID(pk));
                    pk.Close();
                }
            }
            catch{}
        }

        /// <summary>
        /// Tests each known ID from ProductsID.ProductsIDList as a value name under rk and keeps
        /// those that have a value, so the result follows that list's order.
        /// </summary>
        private List<string> GetPluginsID(RegistryKey rk)
        {
            var pluginsID = new List<string>();
            try
            {
                foreach (var id in ProductsID.ProductsIDList)
                {
                    var kv = GetRegValue(rk, id);
                    if(kv != null) pluginsID.Add(id);
                }
            }
            catch
            {
            }
            return pluginsID;
        }

        private List<Product> GetPlugins()
        {
            List<Product> pl = new List<Product>();
            try
            {
                foreach (string name in _pluginsID)
                {
                    // An ID with no matching product adds a null entry, because WhoAmI returns
                    // null in that case.
                    pl.Add(ProductsManager.Instance.WhoAmI(name));
                }
            }
            catch{}
            return pl;
        }

        public string ProductName
        {
            get { return _productName; }
        }
        public string Version
        {
            get { return _version; }
        }
        public string AutomaticActivationUrl
        {
            get    {   return _automaticActivationUrl; }
        }
        public string ManualActivationUrl
        {
            get    { return _manualActivationUrl; }
        }
        public string ActivationId
        {
            get{ return _activationId; }
        }
        public string ExeName
        {
            get{ return _exeName; }
        }
        public string ExeDir
        {
            get { return string.IsNullOrEmpty(ExeName) ? null : Path.GetDirectoryName(ExeName); }
        }
        public List<Product> Plugins
        {
            get
            {
                // Rebuilds the list on every read but returns the same list object, so a list kept
                // from an earlier read changes as well.
                _plugins.Clear();
                _plugins.AddRange(GetPlugins());
                return _plugins;
            }
        }

        public Product Parent
        {
            get
            {
                // Only a found parent is cached. While the lookup gives null, each read searches
                // again; for a product that is not a plugin, _parentId is null and the result
                // stays null.
                if (_parent == null)
                {
                    _parent = ProductsManager.Instance.WhoAmI(_parentId);
                    return _parent;
                }
                return _parent;
            }
        }
        public bool IsPlugin
        {
            get { return _plugin; }
        }


        private string GetRegValue(RegistryKey regKey, string info)
        {
            try
            {
                // Gives the value's string form. A missing value makes GetValue return null and
                // ToString throw, and a null regKey also throws; both are turned into null.
                return regKey.GetValue(info.ToString()).ToString();
            }
            catch{ return null;}
        }
    }
}
