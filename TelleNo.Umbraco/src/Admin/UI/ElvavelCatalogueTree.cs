/*
 * Builds the nodes of the catalogue tree from published Umbraco content. GetRootNode finds the
 * catalogue root by searching for its content type alias. GetChildNodes reads the children of the
 * content whose id is ParentId and turns each one into a tree node, with an icon chosen by
 * document type. Callers set ParentId before asking for children.
 */
using TelleNo.Umbraco.Admin.Interfaces;
using TelleNo.Umbraco.Admin.Models;
using TelleNo.Umbraco.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Web;

namespace TelleNo.Umbraco.Admin.UI
{
    public class ElvavelCatalogueTree : ElvavelTreeController
    {
        private UmbracoHelper _umbracoHelper;

        public ElvavelCatalogueTree()
        {
            // The helper is built from the Umbraco context that is current at construction and is
            // reused by both tree methods.
            _umbracoHelper = new UmbracoHelper(UmbracoContext.Current);
        }

        /// <summary>
        /// Public backing value for ParentId; the two always hold the same number.
        /// </summary>
        public int _ParentId { get; set; }

        public override int ParentId
        {
            get
            {
                return _ParentId; 
            }
            set
            {
                _ParentId = value;
            }
        }

        public override ElvavelTreeNode GetRootNode()
        {
            // Takes the first result of a search for the catalogues content type alias, so only
            // one root is used even if several match.
            var elvavelCatalogueContent = _umbracoHelper.TypedSearch(elvavelCataloguesData.elvavelCataloguesContentTypeAlias, true).FirstOrDefault();
          
            if (elvavelCatalogueContent != null)
            {
                return new ElvavelTreeNode()
                {
                    Id = elvavelCatalogueContent.Id,
                    Name = elvavelCatalogueContent.Name,
                    Icon = "icon-shopping-basket-alt-2 large",
                    RoutePath = null,
                    hasChildren = true
                };
            }
            else
            {
                // No match means the catalogues node does not exist yet; StartedEvent creates it
                // when a content type is saved.
                throw new NullReferenceException("There is no ElvavelCatalogue node. If this error has occured, please navigate to the elvavelCatalogues doc type and hit the save button");
            }
        }

        public override List<ElvavelTreeNode> GetChildNodes()
        {
            var elvavelTreeNodes = new List<ElvavelTreeNode>();
            var elvavelChildNodes = _umbracoHelper.TypedContent(ParentId).Children;
            var contentTypeService = global::Umbraco.Core.ApplicationContext.Current.Services.ContentTypeService;

            // A parent with no children yields an empty list.
            if (elvavelChildNodes.Count() != 0)
            {
              
                foreach (var node in elvavelChildNodes)
                {
                    // Looks up the child's document type, then the content type whose id is that
                    // type's ParentId; this parent type is what identifies variants below.
                    var parentContentType = contentTypeService.GetContentType(contentTypeService.GetContentType(node.DocumentTypeAlias).ParentId);

                    // The three checks are separate ifs rather than else-ifs, so a node matching
                    // more than one is added once per match.
                    if (node.DocumentTypeAlias == elvavelCataloguesData.elvavelCatalogueContentTypeAlias)
                    {
                        elvavelTreeNodes.Add(new ElvavelTreeNode()
                        {
                            Id = node.Id,
                            Name = node.Name,
                            Icon = "icon-folder",
                            RoutePath = null,
                            hasChildren = true

                        });

                    }

                    if (node.DocumentTypeAlias == elvavelCataloguesData.ProductContentTypeAlias)
                    {
                        elvavelTreeNodes.Add(new ElvavelTreeNode()
                        {
                            Id = node.Id,
                            Name = node.Name,
                            Icon = "icon-untitled color-blue",
                            RoutePath = null,
                            hasChildren = true
                        }); ;
                    }
                    

                    if (parentContentType != null)
                    {

                        // Variants are recognised by their document type's parent type rather than
                        // by their own alias, and are shown as leaves with no children.
                        if (parentContentType.Alias == elvavelCataloguesData.ElvavelProductVariantContentTypeAlias)
                        {
                            elvavelTreeNodes.Add(new ElvavelTreeNode()
                            {
                                Id = node.Id,
                                Name = node.Name,
                                Icon = "icon-circle-dotted color-blue",
                                RoutePath = null,
                                hasChildren = false
                            });
                        }


                    }
                }
            }

            return elvavelTreeNodes;
        }
    }
}
