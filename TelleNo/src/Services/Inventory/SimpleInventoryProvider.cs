/*
 * Reports stock purely from whether the catalogue can find a product: a product that is found
 * counts as in stock, and one that is not found, or whose lookup throws, counts as out of stock.
 * No stock counts are kept. Level queries return 999 or 0, the reduce and add calls return 999
 * whatever the amount, and updates and deletes do nothing. The status strings come from this
 * provider's configuration entry, looked up by its Name, so Initialize must have run before they
 * are read.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.Data.SqlClient;
using TelleNo.Models;
using System.Transactions;
using belvoVel.Models;
using TelleNo.Config;

namespace TelleNo.Services.Inventory
{
	internal class SimpleInventoryProvider:InventoryProvider
    {

        #region Properties

        private bool _IsActive;

        public override bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        #region Provider
        /// <summary>
        /// The name stored by base.Initialize is the key that OutOfStockMessage and InStockMessage
        /// use to find this provider's parameters.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
                name = "simpleInventoryProvider";
            if (string.IsNullOrEmpty(config["description"]))
            {
                // The key is removed first because NameValueCollection.Add would join a second
                // value to an existing empty description.
                config.Remove("description");
                config.Add("description", "Simple Inventory Provider");
            }

            //Initialize the base provider
            base.Initialize(name, config);
        }
        #endregion

        /// <summary>
        /// This field is filled lazily from the outOfStockMessage parameter; an empty string means
        /// not yet loaded, so a missing or empty parameter makes every access read configuration
        /// again.
        /// </summary>
        private string _outOfStockMessage = "";
        public string OutOfStockMessage
        {
            get
            {
                if (string.IsNullOrEmpty(_outOfStockMessage))
                {
                    TelleNo.Config.ServicesSection serviceSec = ProviderUtils.GetServiceSection();
                    _outOfStockMessage = serviceSec.InventoryProviders[this.Name].Parameters["outOfStockMessage"];
                }
                return _outOfStockMessage;
            }
        }

        /// <summary>
        /// Uses the same lazy lookup as OutOfStockMessage, but with the inStockMessage parameter.
        /// </summary>
        private string _inStockMessage = "";
        public string InStockMessage
        {
            get
            {
                if (string.IsNullOrEmpty(_inStockMessage))
                {
                    TelleNo.Config.ServicesSection serviceSec = ProviderUtils.GetServiceSection();
                    _inStockMessage = serviceSec.InventoryProviders[this.Name].Parameters["inStockMessage"];
                }
                return _inStockMessage;
            }
        }
        #endregion

        #region Count

        public override bool IsInStock(int productID, DataTypeAttributes productAttributes)
        {
            TelleNo.Models.Product product = null;
            
            try
            {
                // A lookup exception leaves product null, so the product is reported out of stock.
                product = Services.Catalogue.CatalogueService.GetProduct(productID, productAttributes);
            }
            catch { }

            return (product != null);
        }

        /// <summary>
        /// Follows the same rule as IsInStock but looks the product up by SKU; every exception is
        /// swallowed, including ones that have nothing to do with a missing product.
        /// </summary>
        public override bool IsInStockBySku(string sku, DataTypeAttributes productAttributes)
        {
            TelleNo.Models.Product product = null;

            try
            {
                product = Services.Catalogue.CatalogueService.GetProductBySku(sku, productAttributes);
            }
            catch { }

            return (product != null);
        }

        /// <summary>
        /// Repeats the catalogue lookup instead of calling IsInStock, with the same rule of
        /// treating an exception as a missing product; the message returned is whatever
        /// configuration holds, possibly empty or null.
        /// </summary>
        public override string GetInventoryStatus(int productID, DataTypeAttributes productAttributes)
        {
            TelleNo.Models.Product product = null;

            try
            {
                product = Services.Catalogue.CatalogueService.GetProduct(productID, productAttributes);
            }
            catch { }

            if (product != null)
                return InStockMessage;
            else
                return OutOfStockMessage;
        }

        public override string GetInventoryStatusBySku(string sku, DataTypeAttributes productAttributes)
        {
            TelleNo.Models.Product product = null;

            try
            {
                product = Services.Catalogue.CatalogueService.GetProductBySku(sku, productAttributes);
            }
            catch { }

            if (product != null)
                return InStockMessage;
            else
                return OutOfStockMessage;
        }

        /// <summary>
        /// The level is a fixed 999 when IsInStock is true and 0 otherwise, so it never reflects a
        /// real quantity.
        /// </summary>
        public override int GetInventoryLevel(int productID, DataTypeAttributes productAttributes)
        {
            if (IsInStock(productID, productAttributes))
                return 999;
            else
                return 0;
        }

        public override int GetInventoryLevelBySku(string sku, DataTypeAttributes productAttributes)
        {
            if (IsInStockBySku(sku, productAttributes))
                return 999;
            else
                return 0;
        }

        /// <summary>
        /// Nothing is decremented: any amount, whether negative or larger than 999, returns 999.
        /// </summary>
        public override int ReduceInventoryLevel(int productID, DataTypeAttributes productAttributes, int amountPurchased)
        {
            return 999;
        }

        public override int ReduceInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, int amountPurchased)
        {
            return 999;
        }

        /// <summary>
        /// skuSuffix and newInventoryLevel are ignored, and no inventory record is created.
        /// </summary>
        public override int AddInventoryLevel(int productID, DataTypeAttributes productAttributes, string skuSuffix, int newInventoryLevel)
        {
            return 999;
        }

        public override int AddInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, string skuSuffix, int newInventoryLevel)
        {
            return 999;
        }

        public override void UpdateInventoryLevel(int productID, DataTypeAttributes productAttributes, int newInventoryLevel)
        {
            // Do nothing as we don't store inventory level.
        }

        public override void UpdateInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, int newInventoryLevel)
        {
            // Do nothing as we don't store inventory level.
        }

        public override void DeleteInventoryItem(int InventoryID)
        {
            // Do nothing as we don't store inventory level.
        }

        /// <summary>
        /// Returns an Inventory with default field values for any ID, including IDs that have no
        /// product.
        /// </summary>
        public override TelleNo.Models.Inventory GetInventoryData(int productID)
        {
            return new TelleNo.Models.Inventory();
        }

        /// <summary>
        /// Builds one Inventory per child product with only ProductID and Attributes set; all other
        /// fields keep their defaults.
        /// </summary>
        public override List<TelleNo.Models.Inventory> GetInventoryDataByParentSku(string parentSku)
        {
            List<TelleNo.Models.Product> prod = new List<Models.Product>();
            List<TelleNo.Models.Inventory> inv = new List<Models.Inventory>();

            try
            {
                // If the lookup throws, prod stays the empty list created above, so an empty
                // result is returned.
                prod = TelleNo.Services.Catalogue.CatalogueService.GetProductsByParentSku(parentSku);
            }
            catch { }

            if (prod.Count > 0)
            {
                foreach (TelleNo.Models.Product p in prod)
                {
                    inv.Add(new TelleNo.Models.Inventory() { ProductID = p.ProductID, Attributes = p.Attributes });
                }
            }
            return inv;
        }

        /// <summary>
        /// Always returns an empty list, so this provider never supplies inventory data by SKU.
        /// </summary>
        public override List<TelleNo.Models.Inventory> GetInventoryDataBySku(string sku)
        {
            return new List<Models.Inventory>();
        }

        #endregion
    }
}
