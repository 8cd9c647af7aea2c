/*
 * Declares the operations a catalogue store must supply: lookups, listings, adds, updates and
 * deletes for catalogues, categories and products. Deriving from ProviderBase lets an
 * implementation be created and configured by name through the provider model's Initialize. Keys
 * are typed object, so each implementation chooses its own key type. The add overloads that take
 * separate fields return int.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using belvoVel.Models;

namespace TelleNo.Services.Catalogue
{
    public abstract class CatalogueProvider : ProviderBase
    {
        #region IDataProvider Members

        /// <summary>
        /// Both the getter and setter are left to the implementation; nothing here says what sets
        /// the flag or what it switches off.
        /// </summary>
        public abstract bool IsActive { get;set; }

        #endregion

        #region Catalogue Provider Members

        public abstract TelleNo.Models.Catalogue GetCatalogue(object catalogueId);

        public abstract IEnumerable<TelleNo.Models.Catalogue> GetAllCatalogues();

        /// <summary>
        /// The entity overloads of AddCatalogue and AddCategory return the new key as object. Their
        /// field-by-field overloads return int.
        /// </summary>
        public abstract object AddCatalogue(TelleNo.Models.Catalogue catalogue);

        public abstract int AddCatalogue(string name, 
                        bool active, 
                        string description,   
                        DateTime createdOn, 
                        string createdBy,
                        string modifiedOn,
                        DateTime modifiedBy);

        public abstract void UpdateCatalogue(object catalogueId, 
                        string name, 
                        bool active, 
                        string description, 
                        string modifiedOn,
                        DateTime modifiedBy);

        public abstract void UpdateCatalogue(TelleNo.Models.Catalogue catalogue);

        public abstract void DeleteCatalogue(object catalogueId);

        /// <summary>
        /// Category and product links are readable from both sides: products of a category and
        /// categories of a product, by key or by SKU.
        /// </summary>
        public abstract TelleNo.Models.Category GetCategory(object categoryId);

        public abstract IEnumerable<TelleNo.Models.Product> GetCategoryProducts(object categoryId);

        public abstract IEnumerable<TelleNo.Models.Category> GetAllCategories();

        public abstract object AddCategory(TelleNo.Models.Category category);

        public abstract int AddCategory(string name, 
                                        string description,   
                        DateTime createdOn, 
                        string createdBy,
                        string modifiedOn,
                        DateTime modifiedBy);

        public abstract void UpdateCategory(
                        object categoryId, 
                        string name, 
                        string description, 
                        string modifiedOn,
                        DateTime modifiedBy);

        public abstract void DeleteCategory(object categoryId);

        public abstract TelleNo.Models.Product GetProduct(object productId);

        /// <summary>
        /// The overloads taking DataTypeAttributes pass that extra argument to the lookup. How it
        /// affects the result is decided by each implementation.
        /// </summary>
        public abstract TelleNo.Models.Product GetProduct(object productId, DataTypeAttributes attributes);


        public abstract TelleNo.Models.Product GetProductBySku(string sku);

        public abstract TelleNo.Models.Product GetProductBySku(string parentSku, DataTypeAttributes attributes);

        /// <summary>
        /// Returns a List rather than IEnumerable, so callers get a materialised collection they
        /// can index and change.
        /// </summary>
        public abstract List<TelleNo.Models.Product> GetProductsByParentSku(string parentSku);


        public abstract IEnumerable<TelleNo.Models.Category> GetProductCategories(object productId);

        public abstract IEnumerable<TelleNo.Models.Category> GetProductCategoriesBySku(string sku);


        public abstract IEnumerable<TelleNo.Models.Product> GetAllProducts();

        /// <summary>
        /// Unlike AddCatalogue and AddCategory, the entity overload of AddProduct returns the new
        /// key as int.
        /// </summary>
        public abstract int AddProduct(TelleNo.Models.Product product);

        public abstract int AddProduct(
                        string name, 
                        string sku,  
                        TelleNo.Models.Currency currency, 
                        decimal price,  
                        string description, 
                        string content, 
                        string productAttributes, 
                        DateTime createdOn, 
                        string createdBy,
                        string modifiedOn,
                        DateTime modifiedBy );


        /// <summary>
        /// The update overloads take no creation fields, so only the modification values are passed
        /// when a record changes.
        /// </summary>
        public abstract void UpdateProduct(object productId,

                        string name,
                        string sku,
                        TelleNo.Models.Currency currency,
                        decimal price,
                        string description,
                        string content,
                        string productAttributes,
                        string modifiedOn,
                        DateTime modifiedBy);


        /// <summary>
        /// Deletes take only the key; whether dependent links are removed too is left to the
        /// implementation.
        /// </summary>
        public abstract void DeleteProduct(object productId);

        #endregion
    }
}
