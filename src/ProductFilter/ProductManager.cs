/*
 * Keeps one shared set of authorized license entries and uses it to rename and reorder a dongle's
 * product items. CreateInstance must run before Instance is read. It builds the entries from the
 * "ProduktFilter/LicenseDefinition" configuration section or from a fixed list of three, and only
 * when the filter is enabled. UpdateProductNames matches each product text to an entry, gives
 * matched items the entry title and moves them to the front in the order found. It names every
 * other item "License 1", "License 2" and so on. SortProductNames orders the list by text, with
 * null texts first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Configuration;

using log4net;
using NASDongle;

namespace TalveTor.ProductFilter
{
    internal sealed class ProductManager
    {
        // Singleton Instance
        private static volatile ProductManager instance;
        private static object syncRoot = new Object();

        // Authorized licenses by their original name
        internal Dictionary<String, AuthorizedLicenseElement> AuthorizedElements { get; private set; }

        // Indicates if the filter is enabled or disabled
        internal bool IsFilterEnabled { get; private set; }

        private ProductManager(bool isFilterEnabled, bool readProducts = false)
        {
            IsFilterEnabled = isFilterEnabled;
            AuthorizedElements = new Dictionary<String, AuthorizedLicenseElement>();

            // When the filter is disabled the dictionary stays empty, so UpdateProductNames
            // renames every product to "License n".
            if (IsFilterEnabled)
            {
                if (readProducts)
                {
                    // Read Product/Licenses from configuration file
                    System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    LicenseDefinitionSection licenseDefinition = (LicenseDefinitionSection)config.GetSection("ProduktFilter/LicenseDefinition");
                    foreach (AuthorizedLicenseElement authorizedLicenseElement in licenseDefinition.Licenses)
                    {
                        // Dictionary.Add throws ArgumentException if two configured licenses share
                        // the same OriginalName.
                        AuthorizedElements.Add(authorizedLicenseElement.OriginalName, authorizedLicenseElement);
                    }
                }
                else
                {
                    // Create static definitions for now
                    AuthorizedElements.Add("inLab Stack 4.0", new AuthorizedLicenseElement("inLab Stack 4.0", "Brain CAM MC XL", false));
                    AuthorizedElements.Add("inLab Stack SW 4.0", new AuthorizedLicenseElement("inLab Stack SW 4.0", "Brain CAM MC XL", false));
                    // Matching uses Contains, so this key also matches texts such as "SBL 12".
                    // Being counted keeps the trailing number in the title.
                    AuthorizedElements.Add("SBL ", new AuthorizedLicenseElement("SBL ", "SBL ", true));
                }
            }
        }

        public static ProductManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Thrown when CreateInstance has not been called yet.
                    throw new NullReferenceException("Product Filter Manager is not initialized corretly.");
                }

                return instance;
            }
        }

        public static ProductManager CreateInstance(bool isFilterEnabled, bool readProducts)
        {
            // Each call replaces the shared instance, so any entries built by an earlier call are
            // discarded.
            lock (syncRoot)
            {
                instance = new ProductManager(isFilterEnabled, readProducts);
                return instance;
            }
        }
        
        public void UpdateProductNames(SiCASDongle selectedDongle)
        {
            // index numbers the unknown licenses from 1, and numberAuthorizedLicenses is the next
            // front slot for an authorized one.
            int index = 1;
            int numberAuthorizedLicenses = 0;

            // Update products
            for (int i = 0; i < selectedDongle.FirmCodeItems.Products.Count; i++)
            {
                SiCASDongle.ProductItem item = selectedDongle.FirmCodeItems.Products[i];

                // Check if product is authorized               
                string key = GetAuthorizedElementKey(item.Text);
                if (!String.IsNullOrEmpty(key))
                {
                    // Authorized license
                    AuthorizedLicenseElement authorized = AuthorizedElements[key];

                    if (authorized.IsCountered)
                    {
                        // Keeps whatever follows the original name in the text as the counter,
                        // e.g. Text "SBL 12" with original name "SBL " gives "12", so the shown
                        // name becomes "SBL 12".
                        string countNumber = item.Text.Substring(item.Text.IndexOf(key, StringComparison.Ordinal) + key.Length);
                        item.Text = authorized.Title + countNumber;
                    }
                    else
                    {
                        item.Text = authorized.Title;
                    }
                    selectedDongle.FirmCodeItems.Products[i] = item;

                    // The item moves from i to a slot no greater than i, so only the items before
                    // it shift and the next loop step still reaches i+1. For example, [unknown A,
                    // authorized B] becomes ["SBL ..." B, "License 1"].
                    MoveToTop(selectedDongle.FirmCodeItems.Products, selectedDongle.FirmCodeItems.Products[i], i, numberAuthorizedLicenses++);
                }
                else 
                {
                    // Unknown license
                    item.Text = string.Format("{0}{1}", "License ", index++);
                    selectedDongle.FirmCodeItems.Products[i] = item;
                }
            }
        }

        public void SortProductNames(SiCASDongle selectedDongle)
        {
            selectedDongle.FirmCodeItems.Products.Sort(new ProductItemComparer());
        }

        private class ProductItemComparer : IComparer<SiCASDongle.ProductItem>
        {
            public int Compare(SiCASDongle.ProductItem x, SiCASDongle.ProductItem y)
            {
                // Null texts sort before any non-null text, and two nulls are equal.
                if (x.Text == null && y.Text == null)
                {
                    return 0;
                }
                else if (x.Text != null)
                {
                    if (y.Text == null)
                    {
                        return 1;
                    }
                    else
                    {
                        // String.CompareTo uses the current culture's comparison rules.
                        return x.Text.CompareTo(y.Text);
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        private void MoveToTop(List<SiCASDongle.ProductItem> products, SiCASDongle.ProductItem item, int oldIndex, int newIndex)
        {
            products.RemoveAt(oldIndex);
            products.Insert(newIndex, item);
        }

        private string GetAuthorizedElementKey(string key)
        {
            // A null or empty text yields no key, so the caller treats the item as an unknown
            // license.
            if (String.IsNullOrEmpty(key))
            {
                return String.Empty;
            }

            if (AuthorizedElements.ContainsKey(key))
            {
                return key;
            }

            // An exact key match is tried first. Otherwise the first key contained in the text
            // (ordinal, case-sensitive) wins. If several keys match, the choice depends on the
            // dictionary's enumeration order.
            foreach (string authorizedKey in AuthorizedElements.Keys)
            {
                if (key.Contains(authorizedKey))
                {
                    return authorizedKey;
                }
            }

            return String.Empty;
        }
    }
}
