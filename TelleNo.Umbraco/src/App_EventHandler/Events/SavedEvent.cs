/*
 * Keeps Umbraco relations between products and categories in step with selector properties edited
 * on content. When a single content item is saved, a category's product selector or a product's
 * category selector is read as JSON and cleared, then turned into saves and deletes on one shared
 * relation type. The product is always the parent and the category the child. After each batch,
 * the full relation list for that type is stored in the HttpRuntime cache under one fixed key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Models.EntityBase;
using Umbraco.Core.Services;
using TelleNo.Umbraco.Content.PropertyEditorTypes;
using System.Web;
using TelleNo.Umbraco.Content;

namespace TelleNo.Umbraco.App_EventHandler.Events
{
    public class SavedEvent : ApplicationEventHandler
    {
        public SavedEvent()
        {
            // The handler is attached in the constructor, once for each instance that is created.
            ContentService.Saved += this.ContentService_Saved;
        }

        private void ContentService_Saved(IContentService c, SaveEventArgs<IContent> e)
        {
            // Saves of several items at once are ignored; only a save of exactly one entity is
            // processed.
            if (e.SavedEntities.Count() == 1)
            {
                // A node with the elvavelIsCategory property is a category whose selector lists
                // products; both checks can pass for the same node.
                if (e.SavedEntities.Single().HasProperty(elvavelCataloguesData.elvavelIsCategory)) GetProductSelectorData(e.SavedEntities.Single());
                if (e.SavedEntities.Single().HasProperty(elvavelCataloguesData.elvavelIsProduct)) GetCategorySelectorData(e.SavedEntities.Single());
            }
        }

        private void GetProductSelectorData(IContent currentContentNode)
        {
            // Properties are scanned by index, and every property whose alias matches the product
            // selector and holds a non-empty value is handled.
            for (int i = 0; i < currentContentNode.Properties.Count(); i++)
            {
                if (currentContentNode.Properties[i].Alias == elvavelCataloguesData.elvavelProductSelector &&
                    currentContentNode.Properties[i].Value != null &&
                    !String.IsNullOrEmpty(currentContentNode.Properties[i].Value.ToString()))
                {
                    var rel = ApplicationContext.Current.Services.RelationService;

                    // Every product-category link uses this one relation type, looked up by its
                    // alias.
                    var relType = (RelationType)rel.GetRelationTypeByAlias(elvavelCataloguesData.elvavelCommerceRelationTypeAlias);

                    var umbracoProductList = JsonConvert.DeserializeObject<List<ProductSelector>>(currentContentNode.Properties[i].Value.ToString());

                    // The selector value is blanked on the entity after it has been parsed;
                    // nothing here saves the node again.
                    currentContentNode.Properties[i].Value = "";

                    // If no relations of this type exist at all, there is nothing to compare and
                    // selected entries are only created; otherwise the existing relations are
                    // compared entry by entry.
                    if (rel.GetAllRelationsByRelationType(relType).Count() == 0)
                        CreateNewProductCategoryRelation(umbracoProductList, currentContentNode.Id, relType, rel);
                    else
                        CreateProductCategoryRelation(umbracoProductList, relType, rel, currentContentNode);
                }
            }
        }

        private void GetCategorySelectorData(IContent currentContentNode)
        {
            for (int i = 0; i < currentContentNode.Properties.Count(); i++)
            {
                // As on the product path, only a non-empty selector value is parsed.
                if (currentContentNode.Properties[i].Alias == elvavelCataloguesData.elvavelCategorySelector &&
                    currentContentNode.Properties[i].Value != null &&
                    !String.IsNullOrEmpty(currentContentNode.Properties[i].Value.ToString()))
                {
                    var rel = ApplicationContext.Current.Services.RelationService;

                    var relType = (RelationType)rel.GetRelationTypeByAlias(elvavelCataloguesData.elvavelCommerceRelationTypeAlias);

                    var umbracoCategoryList = JsonConvert.DeserializeObject<List<CategorySelector>>(currentContentNode.Properties[i].Value.ToString());

                    currentContentNode.Properties[i].Value = "";

                    if (rel.GetAllRelationsByRelationType(relType).Count() == 0)
                        CreateNewCategoryProductRelation(umbracoCategoryList, currentContentNode.Id, relType, rel);
                    else
                        CreateCategoryProductRelation(umbracoCategoryList, relType, rel, currentContentNode);
                }

            }
        }

        /// <summary>
        /// The product id becomes the relation parent and the saved category the child; entries
        /// with Selected false are skipped.
        /// </summary>
        private void CreateNewProductCategoryRelation(List<ProductSelector> umbracoProductList, int categoryId, RelationType relType, IRelationService rel)
        {
            foreach (ProductSelector umb in umbracoProductList)
            {

                if (umb.Selected) rel.Save(new Relation(umb.ProductId, categoryId, relType));

            }

            // The cache entry is replaced with every relation of the type, not only the ones just
            // saved.
            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", rel.GetAllRelationsByRelationType(relType).ToList());
        }

        /// <summary>
        /// Same as the product path, but for a saved product: the product is the parent and each
        /// selected category is a child.
        /// </summary>
        private void CreateNewCategoryProductRelation(List<CategorySelector> umbracoCategoryList, int productId, RelationType relType, IRelationService rel)
        {
            foreach (CategorySelector umb in umbracoCategoryList)
            {
                if (umb.Selected) rel.Save(new Relation(productId, umb.CategoriesId, relType));
            }

            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", rel.GetAllRelationsByRelationType(relType).ToList());
        }

        /// <summary>
        /// For each selector entry, the relations from that product to this category decide the
        /// action. Unselected deletes all matches, selected with no match saves one, and selected
        /// with a match leaves it alone. Example: entries {5, selected} and {7, unselected}, with
        /// an existing 7→category relation, save 5→category and delete 7→category.
        /// </summary>
        private void CreateProductCategoryRelation(IEnumerable<ProductSelector> umbracoProductList, RelationType relType, IRelationService rel, IContent category)
        {
            // The relation list is read once before the loop, so relations saved during the loop
            // are not seen by later entries.
            var relations = GetAllRelations(rel.GetAllRelationsByRelationType(relType));

            foreach (ProductSelector umb in umbracoProductList)
            {

                //Find parent Of current umbracoProductSelector
                var matchedRelation = relations.Where(r => r.ParentId == umb.ProductId && r.ChildId == category.Id).ToList();
                int counter;

                if (matchedRelation.Count != 0)
                {
                    for (counter = 0; counter < matchedRelation.Count(); counter++)
                    {
                        //delete relation that has been removed from Umbraco
                        if (!umb.Selected) rel.Delete(matchedRelation[counter]);
                    }
                }
                else
                {
                    if (umb.Selected) rel.Save(new Relation(umb.ProductId, category.Id, relType));
                }
            }

            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", rel.GetAllRelationsByRelationType(relType).ToList());
        }

        /// <summary>
        /// Mirror of CreateProductCategoryRelation for a saved product: it matches relations with
        /// this product as parent and the entry's category as child.
        /// </summary>
        private void CreateCategoryProductRelation(IEnumerable<CategorySelector> umbracoCategoryList, RelationType relType, IRelationService rel, IContent product)
        {
            var relations = GetAllRelations(rel.GetAllRelationsByRelationType(relType));

            foreach (CategorySelector umb in umbracoCategoryList)
            {

                //Find parent Of current umbracoProductSelector
                var matchedRelation = relations.Where(r => r.ChildId == umb.CategoriesId && r.ParentId == product.Id).ToList();
                int counter;

                if (matchedRelation.Count != 0)
                {
                    for (counter = 0; counter < matchedRelation.Count(); counter++)
                    {
                        //delete relation that has been removed from Umbraco
                        if (!umb.Selected) rel.Delete(matchedRelation[counter]);
                    }
                }
                else
                {
                    if (umb.Selected) rel.Save(new Relation(product.Id, umb.CategoriesId, relType));
                }
            }

            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", rel.GetAllRelationsByRelationType(relType).ToList());
        }


        /// <summary>
        /// Copies the relations into a list so that later filtering runs over a fixed set.
        /// </summary>
        private List<IRelation> GetAllRelations(IEnumerable<IRelation> relations)
        {
            return relations.ToList();
        }

        /// <summary>
        /// Relations whose parent, the product side, has the given id.
        /// </summary>
        private List<IRelation> FindRelationByParentId(int umbracoProductId, IEnumerable<IRelation> relations)
        {
            return relations.Where(p => p.ParentId == umbracoProductId).ToList();
        }

        /// <summary>
        /// Relations whose child, the category side, has the given id.
        /// </summary>
        private List<IRelation> FindRelationByChildId(int umbracoCategoryId, IEnumerable<IRelation> relations)
        {
            return relations.Where(p => p.ChildId == umbracoCategoryId).ToList();
        }
    }
}
