/*
 * Exposes read-only catalogue queries over Umbraco Web API. Each action passes its call straight
 * to an UmbracoCatalogueProvider.
 */
using System.Collections.Generic;
using System.Web.Http;
using Umbraco.Web.WebApi;
using TelleNo.Models;
using TelleNo.Umbraco.Services.Catalogue;
using Umbraco.Core.Models;

namespace TelleNo.Umbraco.Controllers.api
{
    public class CatalogueController : UmbracoApiController
    {
        UmbracoCatalogueProvider catalogue;

        public CatalogueController()
        {
             // Web API creates a controller for each request, so each request also gets its own
             // provider.
             catalogue = new UmbracoCatalogueProvider();
        }

        public IEnumerable<Product> GetAllProducts()
        {
            return catalogue.GetAllProducts();
        }

        public Product GetProductById(int productId)
        {
            // The value the provider returns is passed back unchanged.
            return catalogue.GetProduct(productId);
        }

        //Provides all relations for products to categories  
        public IEnumerable<IRelation> GetAllUmbracoRelations() {
            // These are the relations between products and categories that the trash handler
            // deletes.
            return catalogue.GetAllUmbracoRelations();
        }

        //Provides the name of the category
        public string GetCategoryNameById(int contentId){
            return catalogue.GetCategoryNameById(contentId);
        }

        /// <summary>
        /// Returns the provider's categories unchanged.
        /// </summary>
        public IEnumerable<Category> GetAllCategories() {
            return catalogue.GetAllCategories();
        }
    }
}
