using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using TelleNo.Config;
using System.Web;
using System.Web.Configuration;
using belvoVel.Models;

namespace TelleNo.Services.Inventory
{
    /// <summary>
    /// This method provides access to inventory methods
    /// </summary>
    public static class InventoryService
    {
        /// <summary>
        /// The default provider, chosen by the defaultProvider setting; the instance methods below
        /// always use this one.
        /// </summary>
        private static InventoryProvider _provider = null;
        private static InventoryProviderCollection _providers = null;
        private static object _lock = new object();

        #region class methods

        /// <summary>
        /// Returns an InventoryProvider instance
        /// </summary>
        /// <returns></returns>
        internal static InventoryProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        /// <summary>
        /// Returns null when no provider with that name is configured.
        /// </summary>
        internal static InventoryProvider Provider(string providerName)
        {
            LoadProviders();
            return (InventoryProvider)_providers[providerName];
        }

        /// <summary>
        /// Returns the collection of InventoryProvider instances
        /// </summary>
        /// <returns></returns>
        internal static InventoryProviderCollection Providers()
        {
            LoadProviders();
            return _providers;
        }

        /// <summary>
        /// Unlike the other services, this reads its own mapped config file instead of going
        /// through ProviderUtils.
        /// </summary>
        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_provider == null)
            {
                if (Licensing.Validate())
                {
                    // Do this again to make sure we're still null
                    lock (_lock)
                    {
                        if (_provider == null)
                        {
                            //Middle-Tier call. Get the commerce config file
                            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                            // Needs an active HttpContext; this throws when called outside a web
                            // request, for example from a background thread.
                            map.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");
                            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                            // Get a reference to the <startkit><services> section
                            ConfigurationSectionGroup configGroup = config.GetSectionGroup("elvavelCommerce");
                            // The cast is null when the group has no "services" section, and the
                            // next access then throws.
                            ServicesSection section = (ServicesSection)configGroup.Sections["services"];

                            _providers = new InventoryProviderCollection();

                            //ProvidersHelper class provided by MS to help with loading 
                            //Provider model configuration sections.
                            ProvidersHelper.InstantiateProviders(section.InventoryProviders, _providers, typeof(InventoryProvider));

                            // A null result means no loaded provider carries the configured
                            // default name.
                            _provider = (InventoryProvider)_providers[section.DefaultInventoryProvider];

                            if (_provider == null)
                                throw new InvalidOperationException(Messages.InventoryProviderInstantiationError);
                        }
                    }
                }
                else
                    throw new InvalidOperationException(Messages.LicenseActivationError);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns whether a product is in stock or not based on its parent ID and attributes.
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>true if the product stock is greater than 0, or false if contrary.</returns>
        public static bool IsInStock(int productID, DataTypeAttributes attributes)
        {
            // Every call below goes through Provider(), so the first one also does the licence
            // check and loading.
            return InventoryService.Provider().IsInStock(productID, attributes);
        }

        /// <summary>
        /// Returns whether a product is in stock or not based on its product code and parent ID and attributes.
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>true if the product stock is greater than 0, or false if contrary.</returns>
        public static bool IsInStockBySku(string sku, DataTypeAttributes attributes)
        {
            return InventoryService.Provider().IsInStockBySku(sku, attributes);
        }

        /// <summary>
        /// Get a message regarding the status of the stock associated with a product. This generally used to show
        /// something like "In Stock", "Out of Stock". You can also specify "Call to order" etc.

        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>A string message. At a minimum, it should be "In Stock" if IsInStock returns true or "Out of Stock" otherwise.
        /// Recommended implementations provide a value that is configurable (appSettings or database).</returns>
        public static string GetInventoryStatus(int productID, DataTypeAttributes attributes)
        {
            return InventoryService.Provider().GetInventoryStatus(productID, attributes);
        }

        /// <summary>
        /// Get a message regarding the status of the stock associated with a product. This generally used to show
        /// something like "In Stock", "Out of Stock". You can also specify "Call to order" etc.
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>A string message. At a minimum, it should be "In Stock" if IsInStock returns true or "Out of Stock" otherwise.
        /// Recommended implementations provide a value that is configurable (appSettings or database).</returns>
        public static string GetInventoryStatusBySku(string sku, DataTypeAttributes attributes)
        {
            return InventoryService.Provider().GetInventoryStatusBySku(sku, attributes);
        }

        /// <summary>
        /// Get the actual amount of available stock for a given product.
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>An integer value representing the no. of available stock for the given product based on the parent ID and attributes.</returns>
        public static int GetInventoryLevel(int productID, DataTypeAttributes attributes)
        {
            return InventoryService.Provider().GetInventoryLevel(productID, attributes);
        }

        /// <summary>
        /// Get the actual amount of available stock for a given product.  
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>An integer value representing the no. of available stock for the given product.</returns>
        public static int GetInventoryLevelBySku(string sku, DataTypeAttributes attributes)
        {
            return InventoryService.Provider().GetInventoryLevelBySku(sku, attributes);
        }

        /// <summary>
        /// Get the actual amount of available stock for a given product after reducing the amount of product that has just been purchased
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <param name="amountPurchased">The amount of the given product that has just been purchased.</param>
        /// <returns>An integer value representing the no. of available stock for the given product based on the parent ID and attributes.</returns>
        public static int ReduceInventoryLevel(int productID, DataTypeAttributes attributes, int amountPurchased)
        {
            return InventoryService.Provider().ReduceInventoryLevel(productID, attributes, amountPurchased);
        }

        /// <summary>
        /// Get the actual amount of available stock for a given product after reducing the amount of product that has just been purchased
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="attributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <param name="amountPurchased">The amount of the given product that has just been purchased.</param>
        /// <returns>An integer value representing the no. of available stock for the given product.</returns>
        public static int ReduceInventoryLevelBySku(string sku, DataTypeAttributes attributes, int amountPurchased)
        {
            return InventoryService.Provider().ReduceInventoryLevelBySku(sku, attributes, amountPurchased);
        }

        public static int AddInventoryLevel(int productID, DataTypeAttributes attributes, string skuSuffix, int newInventoryLevel)
        {
            return InventoryService.Provider().AddInventoryLevel(productID, attributes, skuSuffix, newInventoryLevel);
        }

        public static int AddInventoryLevelBySku(string sku, DataTypeAttributes attributes, string skuSuffix, int newInventoryLevel)
        {
            return InventoryService.Provider().AddInventoryLevelBySku(sku, attributes, skuSuffix, newInventoryLevel);
        }

        public static void UpdateInventoryLevel(int productID, DataTypeAttributes attributes, int newInventoryLevel)
        {
            InventoryService.Provider().UpdateInventoryLevel(productID, attributes, newInventoryLevel);
        }

        public static void UpdateInventoryLevelBySku(string sku, DataTypeAttributes attributes, int newInventoryLevel)
        {
            InventoryService.Provider().UpdateInventoryLevelBySku(sku, attributes, newInventoryLevel);
        }

        public static Models.Inventory GetInventoryData(int productID)
        {
            return InventoryService.Provider().GetInventoryData(productID);
        }

        public static List<Models.Inventory> GetInventoryDataBySku(string sku)
        {
            return InventoryService.Provider().GetInventoryDataBySku(sku);
        }

        public static List<Models.Inventory> GetInventoryDataByParentSku(string parentSku)
        {
            return InventoryService.Provider().GetInventoryDataByParentSku(parentSku);
        }

        /// <summary>
        /// The ID is passed to the provider as-is; SimpleInventoryProvider ignores it.
        /// </summary>
        public static void DeleteInventoryItem(int InventoryID)
        {
            InventoryService.Provider().DeleteInventoryItem(InventoryID);
        }

        #endregion
    }
}
