using System.Collections.Generic;
using System.Web;
using System.Configuration.Provider;
using belvoVel.Models;
namespace TelleNo.Services.Inventory
{
    /// <summary>
    /// Summary description for InventoryProvider
    /// </summary>
    public abstract class InventoryProvider : ProviderBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets whether this Provider is active.
        /// The active Provider is the Provider that is used when loading product 
        /// information into Content entries.
        /// </summary>
        public abstract bool IsActive { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns whether a product is in stock or not based on its parent ID and attributes.
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>true if the product stock is greater than 0, or false if contrary.</returns>
        public abstract bool IsInStock(int productID, DataTypeAttributes productAttributes);

        /// <summary>
        /// Returns whether a product is in stock or not based on its product code and parent ID and attributes.
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>true if the product stock is greater than 0, or false if contrary.</returns>
        public abstract bool IsInStockBySku(string sku, DataTypeAttributes productAttributes);

        /// <summary>
        /// Get a message regarding the status of the stock associated with a product. This generally used to show
        /// something like "In Stock", "Out of Stock". You can also specify "Call to order" etc.

        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>A string message. At a minimum, it should be "In Stock" if IsInStock returns true or "Out of Stock" otherwise.
        /// Recommended implementations provide a value that is configurable (appSettings or database).</returns>
        public abstract string GetInventoryStatus(int productID, DataTypeAttributes productAttributes);

        /// <summary>
        /// Get a message regarding the status of the stock associated with a product. This generally used to show
        /// something like "In Stock", "Out of Stock". You can also specify "Call to order" etc.
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>A string message. At a minimum, it should be "In Stock" if IsInStock returns true or "Out of Stock" otherwise.
        /// Recommended implementations provide a value that is configurable (appSettings or database).</returns>
        public abstract string GetInventoryStatusBySku(string sku, DataTypeAttributes productAttributes);

        /// <summary>
        /// Get the actual amount of available stock for a given product.
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>An integer value representing the no. of available stock for the given product based on the parent ID and attributes.</returns>
        public abstract int GetInventoryLevel(int productID, DataTypeAttributes productAttributes);

        /// <summary>
        /// Get the actual amount of available stock for a given product.  
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <returns>An integer value representing the no. of available stock for the given product.</returns>
        public abstract int GetInventoryLevelBySku(string sku, DataTypeAttributes productAttributes);

        /// <summary>
        /// Get the actual amount of available stock for a given product after reducing the amount of product that has just been purchased
        /// </summary>
        /// <param name="productID">The integer representing the ID of the parent product.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <param name="amountPurchased">The amount of the given product that has just been purchased.</param>
        /// <returns>An integer value representing the no. of available stock for the given product based on the parent ID and attributes.</returns>
        public abstract int ReduceInventoryLevel(int productID, DataTypeAttributes productAttributes, int amountPurchased);

        /// <summary>
        /// Get the actual amount of available stock for a given product after reducing the amount of product that has just been purchased
        /// </summary>
        /// <param name="sku">A string representing the Stock Keeping Unit code for a product, typically it is unique.</param>
        /// <param name="productAttributes">A collection of product attributes associated with the product e.g. size, color, etc.</param>
        /// <param name="amountPurchased">The amount of the given product that has just been purchased.</param>
        /// <returns>An integer value representing the no. of available stock for the given product.</returns>
        public abstract int ReduceInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, int amountPurchased);

        /// <summary>
        /// Sets the level directly rather than changing it by an amount.
        /// </summary>
        public abstract void UpdateInventoryLevel(int productID, DataTypeAttributes productAttributes, int newInventoryLevel);

        public abstract void UpdateInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, int newInventoryLevel);

        /// <summary>
        /// skuSuffix identifies a variant under the parent product; what the returned int means is
        /// left to each implementation.
        /// </summary>
        public abstract int AddInventoryLevel(int productID, DataTypeAttributes productAttributes, string skuSuffix, int newInventoryLevel);

        public abstract int AddInventoryLevelBySku(string sku, DataTypeAttributes productAttributes, string skuSuffix, int newInventoryLevel);

        public abstract Models.Inventory GetInventoryData(int productID);

        public abstract List<Models.Inventory> GetInventoryDataBySku(string sku);

        public abstract List<Models.Inventory> GetInventoryDataByParentSku(string parentSku);

        public abstract void DeleteInventoryItem(int stockID);

        #endregion
    }
}
