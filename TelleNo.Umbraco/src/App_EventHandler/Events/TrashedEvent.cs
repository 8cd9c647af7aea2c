/*
 * Handles content being moved to the recycle bin by deleting commerce relations. For each trashed
 * item that has the product property, it deletes relations where the item is the parent. For each
 * that has the category property, it deletes relations where the item is the child. Both delete
 * methods look up the relation type by alias, delete the matching relations, then re-read every
 * relation of that type and store the list in the HTTP runtime cache. The cache is written after
 * the deletes, so it holds the list as it stands after them.
 */
using TelleNo.Umbraco.Content;
using System.Linq;
using System.Web;
using Umbraco.Core;
using Umbraco.Core.Events;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace TelleNo.Umbraco.App_EventHandler.Events
{
    public class TrashedEvent : ApplicationEventHandler
    {
        public TrashedEvent()
        {
            // Subscribing in the constructor means the handler is attached once for each time this
            // class is constructed.
            ContentService.Trashed += ContentService_Trashed;
        }

        void ContentService_Trashed(IContentService c, MoveEventArgs<IContent> e)
        {
            foreach (var moveEventInfo in e.MoveInfoCollection)
            {
                // The two checks are independent, so an item that has both properties has both
                // kinds of relation removed.
                if (moveEventInfo.Entity.HasProperty(elvavelCataloguesData.elvavelIsProduct))
                   DeleteProductCategoryRelation(moveEventInfo);

                if (moveEventInfo.Entity.HasProperty(elvavelCataloguesData.elvavelIsCategory))
                    DeleteCategoryProductRelation(moveEventInfo);
            }
        }

        private void DeleteProductCategoryRelation(MoveEventInfo<IContent> content)
        {
            var srv = ApplicationContext.Current.Services.RelationService;
            // The explicit cast throws InvalidCastException if the service returns an
            // IRelationType that is not a RelationType.
            var type = (RelationType)srv.GetRelationTypeByAlias(elvavelCataloguesData.elvavelCommerceRelationTypeAlias);
            // Removes every relation of this type whose parent is the trashed product.
            foreach (IRelation relation in srv.GetAllRelationsByRelationType(type).Where(c => c.ParentId == content.Entity.Id).ToList())
                srv.Delete(relation);

            // Cache.Insert replaces any entry under this key, so the list written here replaces
            // the earlier one, and DeleteCategoryProductRelation writes to the same key.
            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", srv.GetAllRelationsByRelationType(type).ToList());
        }

        private void DeleteCategoryProductRelation(MoveEventInfo<IContent> content)
        {
            var srv = ApplicationContext.Current.Services.RelationService;
            var type = (RelationType)srv.GetRelationTypeByAlias(elvavelCataloguesData.elvavelCommerceRelationTypeAlias);
            // Deletes every relation of this type that has the trashed category as its child. An
            // empty result deletes nothing.
            var relations = srv.GetAllRelationsByRelationType(type).Where(c => c.ChildId == content.Entity.Id).ToList();

            if (relations.Count() != 0)
            {
                foreach (var relation in relations)
                {
                    srv.Delete(relation);
                }
            }

            // The list is re-read after the deletes so the cached list no longer contains the
            // relations just removed.
            HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", srv.GetAllRelationsByRelationType(type).ToList());
        }
    }
}
