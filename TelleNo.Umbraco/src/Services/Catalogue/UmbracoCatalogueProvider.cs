/*
 * Serves the shop's catalogues, categories and products from Umbraco content. It maps published
 * nodes into the shop's models and writes products back through the content service. Products and
 * categories are found by a flag property anywhere below a root node, product variants by stock
 * code under a parent product, and catalogues through the legacy Node tree loaded at construction.
 * Product-to-category links are Umbraco relations of one type, with the product as parent and the
 * category as child; the constructor creates that type when it is missing. Relations, products and
 * categories are held in the ASP.NET runtime cache, and every derived list depends on the
 * relations entry, so evicting that entry drops them too. Every add, update and delete method
 * except AddProduct(Product) throws NotImplementedException.
 */
using TelleNo.Models;
using TelleNo.Services.Catalogue;
using TelleNo.Umbraco.Content;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Caching;
using Umbraco.Core;
using Umbraco.Core.Models.EntityBase;
using System.Linq;
using Umbraco.Core.Models;
using Umbraco.Core.Publishing;
using Umbraco.Core.Services;
using Umbraco.Web;
using umbraco;
using umbraco.presentation.nodeFactory;
using belvoVel.Models;
using belvoVel.Services;
using belvoVel.Services.Logging;
using Umbraco.Web.Models;
using Umbraco.Core.Exceptions;
using TelleNo.Umbraco.Resolvers;

namespace TelleNo.Umbraco.Services.Catalogue
{
    /// <summary> 
    /// This class implements various product catalog functions using Umbraco as a backing store
    /// </summary> 
    internal class UmbracoCatalogueProvider : CatalogueProvider
    {
        /// <summary>
        /// Taken once, when the provider is built, from the application-wide service context. It is
        /// used for every relation lookup and for creating the relation type.
        /// </summary>
        private IRelationService _rel = ApplicationContext.Current.Services.RelationService;
        // Made on each use: the service keeps one provider for the site's life, and the helper
        // must work with the current request's context.
        private UmbracoHelper _umbracoHelper { get { return new UmbracoHelper(UmbracoContext.Current); } }
        /// <summary>
        /// One content service per provider, used only by AddProduct to create, update and publish
        /// nodes; all reads go through the published-content helper instead.
        /// </summary>
        private ContentService _contentService = new ContentService();

        //required for the legacy TreeNode code
        Node root = null;

        #region Constructors
        /// <summary>
        /// Ensures the product-category relation type exists and loads the root commerce node.
        /// </summary>
        public UmbracoCatalogueProvider()
        {
            // Runs before the root node is loaded, so the relation type exists before any method
            // asks for product-category relations. If the type is missing, the relation lookups
            // would have no type to filter by.
            IRelationType relType = GetflxProductCategoryRelationType(_rel);

            //Check to see if the relation type has been created
            if (relType == null)
            {
                // The new type is saved under the shared relation-type alias, which is the same
                // alias that GetflxProductCategoryRelationType and GetCategoryNameById look up
                // later. The same fixed Guid is passed for both object-type arguments.
                _rel.Save(new RelationType(new Guid("c66ba18e-eaf3-4cff-8a22-41b16d66a972"), new Guid("c66ba18e-eaf3-4cff-8a22-41b16d66a972"), elvavelCataloguesData.elvavelCommerceRelationTypeAlias));
            }

            // Reading the commerce root id goes through the helper, so construction needs a
            // current Umbraco context. The legacy Node kept here is the starting point for
            // GetAllCatalogues and GetCatalogue.
            root = new Node(GetRootElvavelCommerceContentId());
        }
        #endregion Constructors

        #region General Methods
        /// <summary>
        /// Returns the id of the root content node that holds the commerce catalogues.
        /// </summary>
        /// <returns></returns>
        private int GetRootElvavelCommerceContentId()
        {
            // Only root-level nodes are checked, and the first one whose document type matches the
            // catalogues alias wins. A matching node must exist at the root; otherwise reading Id
            // fails.
            var elvavelCatalogues = _umbracoHelper.TypedContentAtRoot().Where(x => x.DocumentTypeAlias == elvavelCataloguesData.elvavelCataloguesContentTypeAlias).FirstOrDefault();
            return elvavelCatalogues.Id;
        }

        private int GetUmbracoRootContentId()
        {
            // Takes the first published root node in tree order, whatever its type. Category
            // searches start here rather than at the commerce root, so categories anywhere under
            // that first root are found.
            var root = _umbracoHelper.TypedContentAtRoot().FirstOrDefault();
            return root.Id;
        }

        /// <summary>
        /// A method that recursively runs through all the elvavelCommerce content
        /// And returns every node that has a specific PropertyTypeAlias
        /// Used mainly to return all the categories and products that are stored in elvavelCommerce
        /// </summary>
        /// <param name="content">The elvavelCommerce IPublishedContent</param>
        /// <param name="PropertyTypeAlias">The alias to search for e.g. elvavelIsCategory</param>
        /// <param name="contentList">An empty list generated in the calling method. Should remain empty when this method is first called.</param>
        /// <returns></returns>
        private List<IPublishedContent> GetContent(IPublishedContent content, string PropertyTypeAlias, List<IPublishedContent> contentList)
        {
            // Both branches recurse into every child, so the whole subtree is always searched and
            // the property only decides whether this node is added. Nodes are added in pre-order.
            // Example: a root without the flag holding A (flagged), which holds B (flagged), gives
            // the list [A, B].
            if (content.HasProperty(PropertyTypeAlias))
            {
                contentList.Add(content);

                // A node with no children ends the recursion, and the shared list is returned up
                // the call chain unchanged.
                if (content.Children.Count() != 0)
                {
                    foreach (var item in content.Children)
                    {
                        GetContent(item, PropertyTypeAlias, contentList);
                    }   
                }
            }
            else
            {
                if (content.Children.Count() != 0)
                {
                    foreach (var item in content.Children)
                    {
                        GetContent(item, PropertyTypeAlias, contentList);
                    }
                }
            }

            return contentList;
        }

        public IEnumerable<IRelation> GetAllUmbracoRelations()
        {
             // The list comes from the runtime cache when present, so repeated calls do not query
             // the relation service.
             List<IRelation> selectedRelations = GetAllflxProductCategory(_rel);

            // Callers always get a list and never null; with no relations it is empty.
            if (selectedRelations != null && selectedRelations.Count != 0)
            {
                return selectedRelations;
            }
            else
            {
                return new List<IRelation>();
            }

        }

        public string GetCategoryNameById(int contentId)
        {
            // Unlike the other relation lookups, this reads the relations straight from the
            // service on every call, without the runtime cache.
            var relationType = (RelationType)_rel.GetRelationTypeByAlias(elvavelCataloguesData.elvavelCommerceRelationTypeAlias);
            var relations = _rel.GetAllRelationsByRelationType(relationType);

            //Mental note - the code flow is backwards in that to
            //get a category you must declare the product ID. Fun
            foreach (var item in relations)
            {
                // Matches on the relation's parent, which is the product. The name returned
                // belongs to the child, the category. If a product has several categories, only
                // the first relation found is used.
                if (item.ParentId == contentId)
                {
                    return _umbracoHelper.TypedContent(item.ChildId).Name;
                }
            }

            // An id with no relation as parent gives an empty string, not null.
            return string.Empty;
        }
        #endregion General Methods

        #region Node Methods
        /// <summary>
        /// Searches depth-first below the given node and returns the first descendant whose
        /// property equals the value, ignoring case. Each child is tested before its own subtree,
        /// and that subtree is searched before the next sibling. Example: looking for sku "abc"
        /// matches a node whose sku is "ABC".
        /// </summary>
        private IPublishedContent GetNode(IPublishedContent node, string propertyName, string propertyValue)
        {
            
            foreach (var childNode in node.Children)
            {
                // Nodes without the property are skipped for matching but still searched below.
                if (childNode.GetProperty(propertyName) != null)
                {
                    // Both sides are lower-cased with the current culture before comparing, and
                    // the property value is turned into text first.
                    if (childNode.GetProperty(propertyName).Value.ToString().ToLower() == propertyValue.ToLower())
                    {
                        return childNode;
                    }
                }
                
                // The subtree search returns as soon as something is found, so only the first
                // match in depth-first order is ever returned.
                if (node.Children != null && node.Children.Count() > 0)
                {
                    var resultNode = GetNode(childNode, propertyName, propertyValue);

                    if (resultNode != null)
                    {
                        return resultNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first descendant, depth-first, for which every key in the dictionary names a
        /// property whose value equals the given text, ignoring case. With an empty dictionary, no
        /// check runs and the first child is returned.
        /// </summary>
        private IPublishedContent GetNode(IPublishedContent node, Dictionary<string, string> properties)
        {
            foreach (var childNode in node.Children)
            {
                var contains = true; 
                
                foreach (var propertyName in properties.Keys)
                {
                    // One differing property is enough to reject the node, so the loop stops at
                    // the first mismatch.
                    if (childNode.GetProperty(propertyName).Value.ToString().ToLower() != properties[propertyName].ToLower())
                    {
                        contains = false;
                        break;
                    }
                }
                if (contains)
                {
                    return childNode;
                }

                if (node.Children != null && node.Children.Count() > 0)
                {
                    var resultNode = GetNode(childNode, properties);

                    if (resultNode != null)
                    {
                        return resultNode;
                    }
                }
            }
            return null;
        }    
        #endregion Node Methods

        #region XML Methods
        /// <summary>
        /// Starts a fresh list and fills it through the three-argument overload. The result holds
        /// every descendant of the legacy node whose type alias matches, in depth-first pre-order.
        /// </summary>
        private List<Node> GetNodes(Node node, string nodeTypeAlias)
        {
            List<Node> nodeList = new List<Node>();
            foreach (Node n in node.Children)
            {
                if (n.NodeTypeAlias == nodeTypeAlias)
                {
                    nodeList.Add(n);
                }

                if (node.Children != null && node.Children.Count > 0)
                {
                    GetNodes(n, nodeTypeAlias, nodeList);
                }
            }

            return nodeList;
        }

        /// <summary>
        /// Adds matching descendants into the caller's list and returns that same list, so the
        /// recursive calls all build one result.
        /// </summary>
        private List<Node> GetNodes(Node node, string nodeTypeAlias, List<Node> nodeList)
        {
            foreach (Node n in node.Children)
            {
                if (n.NodeTypeAlias == nodeTypeAlias)
                {
                    nodeList.Add(n);
                }

                if (node.Children != null && node.Children.Count > 0)
                {
                    GetNodes(n, nodeTypeAlias, nodeList);
                }
            }

            return nodeList;
        }

        /// <summary>
        /// Copies every property of the node into the attribute set, keyed by property alias.
        /// System values such as the price and sku are included alongside the variant options.
        /// </summary>
        private DataTypeAttributes GetAttributes(ICollection<IPublishedProperty> props)
        {
            DataTypeAttributes dataTypeAttributes = new DataTypeAttributes();
            foreach (var prop in props)
            {
                dataTypeAttributes.Add(prop.PropertyTypeAlias, prop.Value);
            }

            return dataTypeAttributes;
        }

        /// <summary>
        /// Depth-first search of the legacy tree by node id. The first node found with that id is
        /// returned, and an id not under the given node gives null.
        /// </summary>
        private Node GetNode(Node node, int nodeId)
        {
            foreach (Node n in node.Children)
            {
                if (n.Id == nodeId)
                {
                    return n;
                }

                if (node.Children != null && node.Children.Count > 0)
                {
                    var resultNode = GetNode(n, nodeId);

                    if (resultNode != null)
                    {
                        return resultNode;
                    }
                }
            }

            return null;
        }

        #endregion XML Methods

        #region Helper Methods
        /// <summary>
        /// Only the first id in the comma-separated image list is used. The rest are ignored. Null
        /// when the field is empty or names no media item.
        /// </summary>
        private IPublishedContent GetFirstImage(string[] images)
        {
            // The caller passes the image field split on commas. With an empty field, the split
            // still yields one empty string, so the media lookup gets an empty id.
            return _umbracoHelper.TypedMedia(images[0]);
        }

        /// <summary>
        /// Reads every relation type and picks the first whose alias matches. This gives null when
        /// the type has not been created, which is the case the constructor checks for.
        /// </summary>
        private IRelationType GetflxProductCategoryRelationType(IRelationService rel)
        {
            //What we are looking for
            return rel.GetAllRelationTypes().Where(r => r.Alias == elvavelCataloguesData.elvavelCommerceRelationTypeAlias).FirstOrDefault();
        }

        private List<IRelation> GetAllflxProductCategory(IRelationService rel)
        {
            // Every relation of the product-category type is cached under one key. Other cached
            // lists name this key as their dependency, so removing or replacing this entry evicts
            // all of them.
            var relations = (List<IRelation>)HttpRuntime.Cache["elvavelProductCategoryUmbracoRelations"];

            // A cached empty list still counts as a hit, so an empty relation set is not fetched
            // again until the entry is evicted.
            if (relations != null)
            {
                return relations;
            }
            else
            {
                relations = rel.GetAllRelationsByRelationType((RelationType)GetflxProductCategoryRelationType(rel)).ToList();
                // The cache holds a separate copy made by ToList, so on this first call the caller
                // gets a list that is not the cached instance. Later hits return the cached
                // instance itself.
                HttpRuntime.Cache.Insert("elvavelProductCategoryUmbracoRelations", relations.ToList());

                if (relations != null && relations.Count != 0)
                {
                    return relations;
                }
                else
                {
                    return new List<IRelation>();
                } 
            }
        }

        /// <summary>
        /// Keeps the relations whose child is this category, that is, the links from its products.
        /// The matches are appended to the list passed in, which is then returned.
        /// </summary>
        private IEnumerable<IRelation> GetRelationsByCategory(IPublishedContent content, IEnumerable<IRelation> relations, List<IRelation> selectedRelations)
        {
            selectedRelations.AddRange(relations.Where(r => r.ChildId == content.Id));

            return selectedRelations;
        }

        /// <summary>
        /// Only leaf categories contribute relations; a category with children contributes only
        /// through its descendants. Example: category A holding leaf B and category C, which holds
        /// leaf D, yields the relations of B and D but not of A or C.
        /// </summary>
        private IEnumerable<IRelation> GetRelationsByCategoryChildren(IPublishedContent content, List<IRelation> relations, List<IRelation> selectedRelations)
        {
            if (content.Children.Any())
            {
                foreach (var childnode in content.Children)
                {
                    GetRelationsByCategoryChildren(childnode, relations, selectedRelations);
                }
            }
            else
            {
                selectedRelations.AddRange(relations.Where(r => r.ChildId == content.Id).ToList());
            }

            return selectedRelations;
        }

        /// <summary>
        /// Keeps the relations whose parent is this product, so each one's ChildId is a category
        /// linked to it.
        /// </summary>
        private IEnumerable<IRelation> GetRelationsByProduct(IPublishedContent content, List<IRelation> relations, List<IRelation> selectedRelations)
        {
            selectedRelations.AddRange(relations.Where(r => r.ParentId == content.Id).ToList());

            return selectedRelations;
        }
        #endregion Helper Methods

        #region CatalogueProvider Methods
        public override int AddProduct(Models.Product product)
        {
            //Get our elvavelCatalogue node as that will be the parent node
            var catalogue = _umbracoHelper.TypedSearch(elvavelCataloguesData.elvavelCatalogueContentTypeAlias, true).FirstOrDefault();

            //Create the product, or overwrite it when it is already in the catalogue (its ProductID is set)
            var productNode = product.ProductID != 0 ? _contentService.GetById(product.ProductID) : _contentService.CreateContent(product.Name, catalogue.Id, elvavelCataloguesData.elvavelProductContentTypeAlias);
            //set the Values; the flag makes the node one of the catalogue's products
            productNode.SetValue(elvavelCataloguesData.elvavelIsProduct, true);
            // The property aliases written here are the ones GetProduct reads back. Currency is
            // stored as its ISO code.
            productNode.SetValue("name", product.Name);
            productNode.SetValue("sku", product.Sku);
            productNode.SetValue("currency", product.Currency.IsoCode);
            productNode.SetValue("price", product.Price);
            productNode.SetValue("description", product.Description);
            productNode.SetValue("content", product.Content);
            productNode.SetValue("weight", product.Weight);
            productNode.SetValue("width", product.Width);
            productNode.SetValue("height", product.Height);
            productNode.SetValue("length", product.Length);

            //save and publish the content
            _contentService.SaveAndPublishWithStatus(productNode);
            // The cached product list is made again with this product on the next read.
            HttpRuntime.Cache.Remove("AllProducts");

            // For a new product, the id exists only after the save, so it is read last.
            return productNode.Id;
        }

        public override IEnumerable<Models.Catalogue> GetAllCatalogues()
        {
            // Catalogues are every legacy node below the commerce root with the catalogue type
            // alias, at any depth.
            List<Node> catList = GetNodes(root, elvavelCataloguesData.elvavelCatalogueContentTypeAlias);
            List<Models.Catalogue> catalogues = new List<Models.Catalogue>();
            
            foreach (Node catNode in catList)
            {
                Models.Catalogue catalogue = new Models.Catalogue();
                catalogue.CatalogueID = catNode.Id;
                // Reads the properties "Name" and "Description" with capitals, while GetCatalogue
                // reads the lower-case aliases.
                catalogue.Name = catNode.GetProperty("Name").Value;
                catalogue.Description = catNode.GetProperty("Description").Value;
                catalogue.CreatedOn = catNode.CreateDate;
                catalogue.CreatedBy = catNode.CreatorName;
                catalogue.ModifiedOn = catNode.UpdateDate;
                catalogue.ModifiedBy = catNode.WriterName;
                catalogues.Add(catalogue);
            }
            return catalogues;
        }

        public override IEnumerable<Models.Category> GetAllCategories()
        {
            // The search starts at the site's first root node and is resolved before the cache is
            // checked.
            var umbracoRoot = _umbracoHelper.TypedContent(GetUmbracoRootContentId());

            var categories = (List<Models.Category>)HttpRuntime.Cache["AllCategories"];

            // A cached empty list is treated like a miss, so an empty result is searched for again
            // on every call.
            if (categories != null && categories.Count != 0)
            {
                return categories;
            }
            else
            {
                categories = new List<Category>();
                //Get all content that contains (in this case) categories, then adapt it.
                var contentList = GetContent(umbracoRoot, elvavelCataloguesData.elvavelIsCategory, new List<IPublishedContent>());

                foreach(var content in contentList)
                {
                    // A node whose name or description gives null fails on ToString. It is logged
                    // and left out, so the remaining categories are still returned.
                    try
                    {
                        categories.Add(new Category()
                        {
                            CategoryID = content.Id,
                            Name = content.GetPropertyValue("name").ToString(),
                            Description = content.GetPropertyValue("description").ToString()
                        });
                    }
                    catch(Exception)
                    {
                        LoggingService.Log("Null category content - more testing for null values is required for GetContent method");
                    }
                }

                // The categories entry depends on the relations cache key, so dropping the
                // relations entry drops this list as well.
                var cacheDependency = new CacheDependency(null, new[] { "elvavelProductCategoryUmbracoRelations" });
                HttpRuntime.Cache.Insert("AllCategories", categories, cacheDependency);
                return categories;
            }
        }

        public override IEnumerable<Models.Product> GetAllProducts()
        {
            // Products are searched only below the commerce root, unlike categories.
            var elvavelCommerceRoot = _umbracoHelper.TypedContent(GetRootElvavelCommerceContentId());

            var products = (List<Product>)HttpRuntime.Cache["AllProducts"];

            // As with categories, an empty cached list counts as a miss, so an empty catalogue is
            // searched for on every call.
            if (products != null && products.Count != 0)
            {
                return products;
            }
            else
            {
                products = new List<Product>();

                var contentList = GetContent(elvavelCommerceRoot, elvavelCataloguesData.elvavelIsProduct, new List<IPublishedContent>());

                foreach (var content in contentList)
                {
                    // Each node carrying the product flag is mapped by the resolver into a new
                    // Product, in the pre-order that GetContent produced.
                    products.Add(new MapUmbracoToModelResolver<Product>(new Product() ,content).GetModel);
                    
                }

                var cacheDependency = new CacheDependency(null, new[] { "elvavelProductCategoryUmbracoRelations" });

                // AddProduct removes this entry after publishing a product, so the next read
                // rebuilds it.
                HttpRuntime.Cache.Insert("AllProducts", products, cacheDependency);

                return products;
            }
        }

        public override Models.Catalogue GetCatalogue(object catalogueId)
        {
            // The id is turned into text and parsed, so either an int or a numeric string is
            // accepted; other text throws FormatException.
            Node catalogue = GetNode(root, int.Parse(catalogueId.ToString()));
            return new Models.Catalogue()
            {
                CatalogueID = catalogue.Id,
                Name = catalogue.GetProperty("name").Value,
                Description = catalogue.GetProperty("description").Value,
                CreatedOn = catalogue.CreateDate,
                CreatedBy = catalogue.CreatorName,
                ModifiedOn = catalogue.UpdateDate,
                ModifiedBy = catalogue.WriterName
            };
        }

        public override Models.Category GetCategory(object categoryId)
        {
            // Builds the legacy node straight from the id, without searching the tree or checking
            // the node type.
            var category = new Node(int.Parse(categoryId.ToString()));

            return new Category()
            {
                CategoryID = category.Id,
                Name = category.GetProperty("name").Value,
                Description = category.GetProperty("description").Value,
                CreatedOn = category.CreateDate,
                CreatedBy = category.CreatorName,
                ModifiedOn = category.UpdateDate,
                ModifiedBy = category.WriterName
            };
        }

        public override IEnumerable<Models.Product> GetCategoryProducts(object categoryId)
        {
            // Each category has its own cache entry, keyed by the id's text. Example: id 1234 uses
            // "ProductsByCategoryId-1234".
            var products = (List<Product>)HttpRuntime.Cache["ProductsByCategoryId-" + categoryId.ToString()];

            if (products != null && products.Count != 0)
            {
                return products;
            }
            else
            {
                var category = _umbracoHelper.TypedContent(categoryId);

                var relations = GetAllflxProductCategory(_rel);

                //If you select a parent category, the children will be grabbed
                var selectedRelations = new List<IRelation>();

                // For a parent category, only the leaf categories below it supply relations, not
                // the parent itself; for a leaf, its own relations are used.
                if(category.Children.Any())
                    selectedRelations.AddRange(GetRelationsByCategoryChildren(category, relations, new List<IRelation>()));
                else
                    selectedRelations.AddRange(GetRelationsByCategory(category, relations, new List<IRelation>()));

                products = new List<Product>();
                foreach (var r in selectedRelations)
                {
                    // The relation parent is the product. Products that cannot be found in the
                    // published cache are skipped. A product linked to two leaves under the same
                    // parent appears twice.
                    IPublishedContent temp = _umbracoHelper.TypedContent(r.ParentId);

                    if (temp != null)
                        products.Add(GetProduct(temp.Id));
                }

                var cacheDependency = new CacheDependency(null, new[] { "elvavelProductCategoryUmbracoRelations" });
                // An empty result is cached too, but the check at the top treats an empty list as
                // a miss, so it is built again on the next call.
                HttpRuntime.Cache.Insert("ProductsByCategoryId-" + categoryId.ToString(), products, cacheDependency);

                return products;
            }
        }

        public override Models.Product GetProduct(object productId)
        {
            // Null when the id has no published content; otherwise every listed property is read,
            // and a missing one fails.
            IPublishedContent content = _umbracoHelper.TypedContent(productId);

            if (content == null)
                return null;

            // The dimensions and price are parsed from the stored text with Decimal.Parse, which
            // uses the current culture. Example: "12.50" reads as 12.5 under an English culture.
            return new Models.Product()
            {
                ProductID = content.Id,
                Sku = (string)content.GetPropertyValue("sku"),
                Price = Decimal.Parse(content.GetProperty("price").Value.ToString()),
                Name = (string)content.GetProperty("name").Value,
                Description = content.GetProperty("description").Value.ToString(),
                Content = content.GetProperty("content").Value.ToString(),
                Weight = Decimal.Parse(content.GetProperty("weight").Value.ToString()),
                Width = Decimal.Parse(content.GetProperty("width").Value.ToString()),
                Height = Decimal.Parse(content.GetProperty("height").Value.ToString()),
                Length = Decimal.Parse(content.GetProperty("length").Value.ToString()),
                Attributes = GetAttributes(content.Properties),
                ImagePath = GetFirstImage(content.GetProperty("image").Value.ToString().Split(','))?.Url,
                ProductURL = content.Url,
                CreatedOn = content.CreateDate,
                CreatedBy = content.CreatorName,
                ModifiedOn = content.UpdateDate,
                ModifiedBy = content.WriterName
            };
        }

        public override Product GetProductBySku(string parentSku, DataTypeAttributes attributes)
        {
            // Attribute values are turned into text so that GetNode can compare them, ignoring
            // case, against the variant's property values.
            var properties = attributes.ToDictionary(p => p.Key, p => p.Value.ToString());

            var elvavelCommerceRoot = _umbracoHelper.TypedContent(GetRootElvavelCommerceContentId());

            //Get the sku of the product
            var parentNode = GetNode(elvavelCommerceRoot, "sku", parentSku);

            // Searches only below the parent product. With no matching variant, the parent itself
            // is returned further down; an unknown stock code gives null.
            var childNode = parentNode == null ? null : GetNode(parentNode, properties);

            if (childNode != null)
            {
                var product = new Product();

                product.ProductID = childNode.Id;
                // The variant's stock code is the parent's plus the variant's suffix, and its
                // price is the parent's plus the adjustment. Example: sku "ABC" with suffix
                // "-RED", and price 100 with adjustment 15, give "ABC-RED" at 115.
                product.Sku = parentSku + childNode.GetProperty("skuSuffix").Value;
                product.Price = Decimal.Parse(parentNode.GetProperty("price").Value.ToString()) + Decimal.Parse(childNode.GetProperty("priceAdjustment").Value.ToString());
                // The name is the parent's and the variant's names joined with a space. The text,
                // dimensions, image and URL come from the parent, while the id, attributes and
                // audit fields come from the variant.
                product.Name = parentNode.GetProperty("name").Value + " " + childNode.GetProperty("name").Value;
                product.Description = parentNode.GetProperty("description").Value.ToString();
                product.Content = parentNode.GetProperty("content").Value.ToString();
                product.Weight = Decimal.Parse(parentNode.GetProperty("weight").Value.ToString());
                product.Width = Decimal.Parse(parentNode.GetProperty("width").Value.ToString());
                product.Height = Decimal.Parse(parentNode.GetProperty("height").Value.ToString());
                product.Length = Decimal.Parse(parentNode.GetProperty("length").Value.ToString());
                product.Attributes = GetAttributes(childNode.Properties);
                product.ImagePath = GetFirstImage(parentNode.GetProperty("image").Value.ToString().Split(','))?.Url;
                product.ProductURL = parentNode.Url;
                product.CreatedOn = childNode.CreateDate;
                product.CreatedBy = childNode.CreatorName;
                product.ModifiedOn = childNode.UpdateDate;
                product.ModifiedBy = childNode.WriterName;

                return product;
            }
            else
            {
                // With no matching variant, the parent product is returned with its own stock
                // code, price and properties.
                if (parentNode != null)
                {
                    var product = new Product();

                    product.ProductID = parentNode.Id;
                    product.Sku = parentSku;
                    product.Price = Decimal.Parse(parentNode.GetProperty("price").Value.ToString());
                    product.Name = (string)parentNode.GetProperty("name").Value;
                    product.Description = parentNode.GetProperty("description").Value.ToString();
                    product.Content = parentNode.GetProperty("content").Value.ToString();
                    product.Weight = Decimal.Parse(parentNode.GetProperty("weight").Value.ToString());
                    product.Width = Decimal.Parse(parentNode.GetProperty("width").Value.ToString());
                    product.Height = Decimal.Parse(parentNode.GetProperty("height").Value.ToString());
                    product.Length = Decimal.Parse(parentNode.GetProperty("length").Value.ToString());
                    product.Attributes = GetAttributes(parentNode.Properties);
                    product.ImagePath = GetFirstImage(parentNode.GetProperty("image").Value.ToString().Split(','))?.Url;
                    product.ProductURL = parentNode.Url;
                    product.CreatedOn = parentNode.CreateDate;
                    product.CreatedBy = parentNode.CreatorName;
                    product.ModifiedOn = parentNode.UpdateDate;
                    product.ModifiedBy = parentNode.WriterName;

                    return product;
                }
                else
                    return null;
            }
        }

        public override Models.Product GetProductBySku(string sku)
        {
            // Goes through the cached full product list and compares stock codes exactly, with
            // case. The first match wins, and no match gives null.
            return GetAllProducts().FirstOrDefault(p => p.Sku == sku);
        }

        public override IEnumerable<Models.Category> GetProductCategories(object productId)
        {
            // Each product has its own cache entry, keyed by the id's text. As with the other
            // lists, an empty cached list is rebuilt on each call.
            var categories = (List<Category>)HttpRuntime.Cache["CategoriesByProductId-" + productId.ToString()];

            if (categories != null && categories.Count != 0)
            {
                return categories;
            }
            else
            {
                var product = _umbracoHelper.TypedContent(productId);

                var relations = GetAllflxProductCategory(_rel);

                var selectedRelations = new List<IRelation>();
                // Relations whose parent is this product are used, and each child id is a
                // category.
                selectedRelations.AddRange(GetRelationsByProduct(product, relations, new List<IRelation>()));

                categories = new List<Category>();

                foreach (var r in selectedRelations)
                {
                    // Categories not found in the published cache are skipped. Those that are
                    // found are then read again through the legacy node in GetCategory.
                    IPublishedContent temp = _umbracoHelper.TypedContent(r.ChildId);

                    if (temp != null)
                        categories.Add(GetCategory(temp.Id));
                }

                var cacheDependency = new CacheDependency(null, new[] { "elvavelProductCategoryUmbracoRelations" });
                // Like the other derived lists, this entry depends on the relations cache key.
                HttpRuntime.Cache.Insert("CategoriesByProductId-" + productId.ToString(), categories, cacheDependency);

                return categories;
            }
        }

        public override bool IsActive { get; set; }

        public override Models.Product GetProduct(object productId, DataTypeAttributes attributes)
        {
            // Without attributes this is the product itself; with them, the product's variant that
            // matches them (or the product when none does), found by its stock code as
            // GetProductBySku does. Null for an unknown or unpublished id.
            IPublishedContent content = _umbracoHelper.TypedContent(productId);

            if (content == null)
                return null;

            if (attributes == null || attributes.Count == 0)
                return GetProduct(productId);

            // The variant lookup restarts from the product's stock code, so it searches
            // depth-first from the commerce root and may land on a different node if another node
            // has the same code.
            return GetProductBySku((string)content.GetPropertyValue("sku"), attributes);
        }

        // Catalogues, categories and products are edited in Umbraco, so these are not supported here.
        public override object AddCatalogue(Models.Catalogue catalogue)
        {
            throw new NotImplementedException();
        }

        public override int AddCatalogue(string name, bool active, string description, DateTime createdOn, string createdBy, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void UpdateCatalogue(object catalogueId, string name, bool active, string description, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void UpdateCatalogue(Models.Catalogue catalogue)
        {
            throw new NotImplementedException();
        }

        public override void DeleteCatalogue(object catalogueId)
        {
            throw new NotImplementedException();
        }

        public override object AddCategory(Models.Category category)
        {
            throw new NotImplementedException();
        }

        public override int AddCategory(string name, string description, DateTime createdOn, string createdBy, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void UpdateCategory(object categoryId, string name, string description, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void DeleteCategory(object categoryId)
        {
            throw new NotImplementedException();
        }

        public override int AddProduct(string name, string sku, Models.Currency currency, decimal price, string description, string content, string productAttributes, DateTime createdOn, string createdBy, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void UpdateProduct(object productId, string name, string sku, Models.Currency currency, decimal price, string description, string content, string productAttributes, string modifiedOn, DateTime modifiedBy)
        {
            throw new NotImplementedException();
        }

        public override void DeleteProduct(object productId)
        {
            throw new NotImplementedException();
        }

        public override IEnumerable<Models.Category> GetProductCategoriesBySku(string sku)
        {
             var elvavelCommerceRoot = _umbracoHelper.TypedContent(GetRootElvavelCommerceContentId());

            //Get the sku of the product
             var productNode = GetNode(elvavelCommerceRoot, "sku", sku);

             return new List<Category>();
        }
        #endregion CatalogueProvider Methods

        /// <summary>
        /// Overwrites the base definition of the method.
        /// Simply retrieves the parent node of the product, and
        /// iterate over its children.
        /// </summary>
        /// <param name="parentSku"></param>
        /// <returns></returns>
        public override List<Product> GetProductsByParentSku(string parentSku)
        {
            var elvavelCommerceRoot = _umbracoHelper.TypedContent(GetRootElvavelCommerceContentId());

            //Get the sku of the product
            var parentNode = GetNode(elvavelCommerceRoot, "sku", parentSku);

            var products = new List<Product>();

            // Only direct children are treated as variants. Deeper descendants are not listed. An
            // unknown stock code gives an empty list.
            if (parentNode != null && parentNode.Children.Any())
            {
                // Each direct child becomes a variant. Its stock code is the parent's plus the
                // child's suffix, and its price is the parent's plus the child's adjustment.
                // Example: sku "ABC" with suffix "-L", and price 40 with adjustment 5, give
                // "ABC-L" at 45.
                foreach (var childNode in parentNode.Children)
                {
                    // The name comes from the child's node name, not its "name" property, unlike
                    // GetProductBySku. The text, dimensions, image and URL are copied from the
                    // parent.
                    products.Add(new Product()
                    {
                        ProductID = childNode.Id,
                        Name = childNode.Name,
                        Attributes = GetAttributes(childNode.Properties),
                        Sku = parentSku + childNode.GetProperty("skuSuffix").Value,
                        Price = Decimal.Parse(parentNode.GetProperty("price").Value.ToString()) + Decimal.Parse(childNode.GetProperty("priceAdjustment").Value.ToString()),
                        Description = parentNode.GetProperty("description").Value.ToString(),
                        Content = parentNode.GetProperty("content").Value.ToString(),
                        Weight = Decimal.Parse(parentNode.GetProperty("weight").Value.ToString()),
                        Width = Decimal.Parse(parentNode.GetProperty("width").Value.ToString()),
                        Height = Decimal.Parse(parentNode.GetProperty("height").Value.ToString()),
                        Length = Decimal.Parse(parentNode.GetProperty("length").Value.ToString()),
                        ImagePath = GetFirstImage(parentNode.GetProperty("image").Value.ToString().Split(','))?.Url,
                        ProductURL = parentNode.Url,
                        CreatedOn = childNode.CreateDate,
                        CreatedBy = childNode.CreatorName,
                        ModifiedOn = childNode.UpdateDate,
                        ModifiedBy = childNode.WriterName
                    });
                }
            }

            return products;
        }
    }
}
