/*
 * Holds the serializable update journal: a tree of products rooted in CurrentProducts, plus the
 * user's stored answer about updating. Lookups walk the tree depth-first, parents before children,
 * and return the first product a SearchCondition accepts, so NextProductForDownload and
 * NextProductForInstall yield products in document order. UpdatesSize adds up the sizes of
 * products at every level that still need an update. ProcessJournal is meant to run on a freshly
 * read journal before it is saved, because it records each product's installed version as
 * OldVersion, and Product.BeUpdate relies on that value.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Management;

using System.Xml.Serialization;

using Ralrilor.Common;
using Ralrilor.Network;

namespace Ralrilor.Update
{
    [Serializable, XmlRoot("Journal")]
    public class Journal
    {
        /// <summary>
        /// NotAsk (0) is the value a journal gets when its XML has no UserChoice element, so the
        /// user will be asked; UpdaterManager writes Agree or NotArgree after asking.
        /// </summary>
        public enum UserChoice { NotAsk = 0, Agree = 1, NotArgree = 2 }
        [XmlElement("UserChoice")]
        public UserChoice UserAgreement;

        /// <summary>
        /// Sums Size over every product in the tree whose BeUpdate is true. For example, a root of
        /// 100 that needs an update with one installed child of 40 gives 100. Each BeUpdate
        /// evaluation reads the registry.
        /// </summary>
        public int UpdatesSize
        {
            get
            {
                int size = 0;

                foreach (Product product in CurrentProducts)
                {
                    size += product.BeUpdate ? product.Size : 0;
                    size += CalculateUpdatesSizeForProduct(product);
                }

                return size;
            }
        }

        /// <summary>
        /// Covers descendants only; the caller adds the root itself, so no product is counted
        /// twice.
        /// </summary>
        private static int CalculateUpdatesSizeForProduct(Product product)
        {
            int Sum = 0;

            foreach (Product subProduct in product.SubProducts)
            {
                Sum += subProduct.BeUpdate ? subProduct.Size : 0;
                Sum += CalculateUpdatesSizeForProduct(subProduct);
            }

            return Sum;
        }

        public Product NextProductForDownload
        {
            get
            {
                return SearchFor(new SearchCondition(SearchConditions.NextDownload), null);
            }
        }

        public Product NextProductForInstall
        {
            get
            {
                return SearchFor(new SearchCondition(SearchConditions.NextInstall), null);
            }
        }
        
        public Product GetProductByID(string productID)
        {
            return SearchFor(new SearchCondition(SearchConditions.ID),productID);
        }

        /// <summary>
        /// Returns null when nothing matches at any depth, including when CurrentProducts is empty.
        /// </summary>
        private Product SearchFor(SearchCondition Condition, object arg)
        {
            Product result = null;
            
            foreach (Product product in CurrentProducts)
            {
                result = SearchForInProduct(Condition, product, arg);
                if (result != null)
                    return result;
            }

            return result;
        }

        /// <summary>
        /// Tests the node before its children (pre-order), so a matching parent is returned ahead
        /// of any matching descendant.
        /// </summary>
        private static Product SearchForInProduct(SearchCondition Condition, Product product, object arg)
        {
            if (Condition.Invoke(product, arg))
                return product;

            Product result = null;
            foreach (Product child in product.SubProducts)
            {
                result = SearchForInProduct(Condition, child, arg);
                if (result != null)
                    return result;
            }

            return result;
        }

        /// <summary>
        /// The second argument carries the search key; only the ID condition reads it.
        /// </summary>
        public delegate bool SearchCondition(Product product, object obj);

        public static class SearchConditions
        {
            public static bool NextDownload(Product product,object obj)
            {
                // Uses non-short-circuit &, so Downloaded is evaluated even when BeUpdate is
                // false, and Downloaded deletes a local file whose hash does not match.
                return product.BeUpdate & !product.Downloaded;
            }

            public static bool NextInstall(Product product, object obj)
            {
                return product.BeUpdate & !product.Installed;
            }

            public static bool ID(Product product, object obj)
            {
                // The as cast turns a non-string key into null, which matches only a product whose
                // ID is null.
                return product.ID == (obj as string);
            }
        }

        public List<Product> CurrentProducts = new List<Product>();

        /// <summary>
        /// Copies each product's registry version into OldVersion across the whole tree; a product
        /// not found in the registry gets NullVersion and then reports BeUpdate as false.
        /// </summary>
        public void ProcessJournal()
        {
            foreach (Product product in CurrentProducts)
            {
                product.OldVersion = product.CurrentVersion;
                _ProcessJournalProducts(product);
            }
        }

        private void _ProcessJournalProducts(Product product)
        {
            foreach (Product subProduct in product.SubProducts)
            {
                subProduct.OldVersion = subProduct.CurrentVersion;
                _ProcessJournalProducts(subProduct);
            }
        }
    }
}
