/*
 * Gives static access to the product catalogue by handing every call to the catalogue provider
 * that the services configuration section names as default. The first call checks the licence,
 * then builds all configured catalogue providers under a lock and keeps the default one in a
 * static field. Later calls skip both the licence check and the lock. Each public method only
 * forwards its arguments to that provider and returns its result unchanged.
 */
using TelleNo.Config;
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Configuration;
using belvoVel.Models;

namespace TelleNo.Services.Catalogue
{
    /// <summary>
    /// This class provides access to the catalogue through the default catalogue provider
    /// </summary>
    public class CatalogueService
    {
        /// <summary>
        /// Stays null until a load succeeds; if loading throws, it is still null and the next call
        /// tries again.
        /// </summary>
        static CatalogueProvider _provider = null;
        static CatalogueProviderCollection _providers = null;
        static object _lock = new object();

        static internal CatalogueProvider Provider()
        {
            LoadProviders();
            return _provider;
        }

        private static void LoadProviders()
        {
            // Avoid claiming lock if providers are already loaded
            if (_provider == null)
            {
                // The licence is checked only while no provider is loaded; a failed check throws
                // before any lock is taken.
                if (Licensing.Validate())
                {
                    lock (_lock)
                    {
                        // Do this again to make sure _provider is still null
                        if (_provider == null)
                        {
                            ServicesSection sec = ProviderUtils.GetServiceSection();

                            _providers = new CatalogueProviderCollection();
                            ProvidersHelper.InstantiateProviders(sec.CatalogueProviders, _providers, typeof(CatalogueProvider));
                            // The default provider's name comes from the section; a name that is
                            // missing from the collection, or a provider that is not a
                            // CatalogueProvider, gives null and throws below.
                            _provider = _providers[sec.DefaultCatalogueProvider] as CatalogueProvider;

                            if (_provider == null)
                            {
                                throw new InvalidOperationException(Messages.CatalogueProviderInstantiationError);
                            }
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException(Messages.LicenseActivationError);
                }
            }
        }

        public static Models.Product GetProductBySku(string sku)
        {
            return Provider().GetProductBySku(sku);
        }

        /// <summary>
        /// Gets the variant of a product chosen by its attributes
        /// </summary>
        public static Models.Product GetProductBySku(string parentSku, DataTypeAttributes attributes)
        {
            return Provider().GetProductBySku(parentSku, attributes);
        }

        public static Models.Product GetProduct(int productId)
        {
            return Provider().GetProduct(productId);
        }

        public static Models.Product GetProduct(int productId, DataTypeAttributes attributes)
        {
            return Provider().GetProduct(productId, attributes);
        }

        public static List<Models.Product> GetProductsByParentSku(string parentSku)
        {
            return Provider().GetProductsByParentSku(parentSku);
        }

        public static Models.Category GetCategory(int categoryId)
        {
            return Provider().GetCategory(categoryId);
        }

        public static IEnumerable<Models.Category> GetProductCategories(int productId)
        {
            return Provider().GetProductCategories(productId);
        }

        public static int AddProduct(Models.Product product)
        {
            return Provider().AddProduct(product);
        }
    }
}
