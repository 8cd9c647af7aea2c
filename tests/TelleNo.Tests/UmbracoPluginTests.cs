/*
 * Drives the Umbraco plug-in over HTTP the way an editor would. The helpers save category and
 * product nodes through the back-office PostSave endpoint, trash nodes by id, and read relations
 * from the catalogue API as "parent>child" strings. Tests that share the main site give every name
 * and SKU a unique suffix so they cannot collide. Tests that trash a root or remove every relation
 * start their own site process on port 8082 and dispose it when done, which keeps those changes
 * out of the shared site. The assertions cover the catalogue API, the tools tree and its menus,
 * and how saving and trashing keep product-to-category relations in step.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// The Umbraco plug-in's own jobs, played through the Umbraco stand-in the way the host and an
    /// editor reach them: the catalogue API, the back-office tree and the content events.
    /// </summary>
    [Collection("site")]
    public class UmbracoPluginTests
    {
        /// <summary>
        /// This route is relative to the visitor's base address, so it works on the shared site and
        /// on a second process alike.
        /// </summary>
        const string Backoffice = "umbraco/backoffice/";
        /// <summary>
        /// Id of the catalogue node that new categories and products are saved under unless another
        /// parent is given.
        /// </summary>
        const int MainCatalogue = 1101;

        /// <summary>
        /// Posts the node to PostSave, which must succeed, and returns the Id in the answer.
        /// Sending an id instead of a parentId saves over an existing node, as the relation tests
        /// do.
        /// </summary>
        static int Save(Visitor editor, object node)
        {
            return (int)editor.Post(Backoffice + "UmbracoApi/Content/PostSave", node)["Id"];
        }

        /// <summary>
        /// Products, when given, is a list of { ProductId, Selected } picks. Without them the
        /// selector is sent as an empty string.
        /// </summary>
        static int NewCategory(Visitor editor, string name, object products = null)
        {
            return Save(editor, new { parentId = MainCatalogue, name, contentTypeAlias = "elvavelCategory",
                properties = new { elvavelIsCategory = true, name, description = name + " things", elvavelProductSelector = products ?? "" } });
        }

        /// <summary>
        /// Saves a product priced 5.00 GBP. Categories is a list of { CategoriesId, Selected }
        /// picks, and image is a media id. An empty image leaves the product without one, so its
        /// ImagePath reads null.
        /// </summary>
        static int NewProduct(Visitor editor, string sku, object categories = null, int parentId = MainCatalogue, string image = "1301")
        {
            return Save(editor, new { parentId, name = sku, contentTypeAlias = "elvavelProduct",
                properties = new { elvavelIsProduct = true, name = sku, sku, price = "5.00", currency = "GBP", description = "Mugs & cups", content = "c",
                    weight = "1", width = "1", height = "1", length = "1", image, elvavelCategorySelector = categories ?? "" } });
        }

        /// <summary>
        /// Turns each relation into "ParentId&gt;ChildId" so the tests can compare plain strings.
        /// In these tests the product is always the parent and the category the child.
        /// </summary>
        static string[] Relations(Visitor visitor)
        {
            return visitor.Get("umbraco/api/catalogue/GetAllUmbracoRelations").Select(r => r["ParentId"] + ">" + r["ChildId"]).ToArray();
        }

        static void Trash(Visitor editor, int id)
        {
            // Any answer other than a success fails the test at this point.
            Assert.True(editor.Send(HttpMethod.Delete, Backoffice + "UmbracoApi/Content/DeleteById?id=" + id).IsSuccessStatusCode);
        }

        static string Unique(string prefix)
        {
            // Eight hex characters of a new GUID keep names and SKUs distinct between tests and
            // between runs on the shared site.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void CatalogueApiReadsProductsCategoriesAndRelations()
        {
            var editor = Site.NewVisitor();
            string name = Unique("Cat"), sku = Unique("SKU");
            int category = NewCategory(editor, name);
            // This product is saved with no image, to show that GetProductById then answers a null
            // ImagePath.
            int bare = NewProduct(editor, Unique("SKU"), image: "");
            // Picking the category makes the save record a product>category relation, which is
            // checked below.
            int product = NewProduct(editor, sku, new[] { new { CategoriesId = category, Selected = true } });

            var found = editor.Get("umbraco/api/catalogue/GetProductById?productId=" + product);
            Assert.Equal(sku, (string)found["Sku"]);
            Assert.Equal(5.00m, (decimal)found["Price"]);
            // Media id 1301, the NewProduct default, resolves to this path.
            Assert.Equal("/media/1301/mug.jpg", (string)found["ImagePath"]);
            Assert.Null((string)editor.Get("umbraco/api/catalogue/GetProductById?productId=" + bare)["ImagePath"]);
            // Text is listed as it was typed.
            Assert.Contains(editor.Get("umbraco/api/catalogue/GetAllProducts"), p => (string)p["Sku"] == sku && (string)p["Description"] == "Mugs & cups");
            Assert.Contains(editor.Get("umbraco/api/catalogue/GetAllCategories"), c => (int)c["CategoryID"] == category && (string)c["Name"] == name);
            Assert.Contains(product + ">" + category, Relations(editor));
            // When asked with a product's id, GetCategoryNameById answers the name of the category
            // the product is related to.
            Assert.Equal(name, (string)editor.Get("umbraco/api/catalogue/GetCategoryNameById?contentId=" + product));
        }

        [Fact]
        public void ToolsTreeListsRootsFixedChildrenCatalogueContentAndMenus()
        {
            var editor = Site.NewVisitor();
            const string tree = Backoffice + "elvavelCommerceApplication/elvavelTree/";
            string catalogue = Unique("Range");
            // Saving under 1100 puts a new catalogue among the children of the Catalogues root,
            // which is checked at the end of the test.
            int catalogueId = Save(editor, new { parentId = 1100, name = catalogue, contentTypeAlias = "elvavelCatalogue", properties = new { name = catalogue } });
            int product = NewProduct(editor, Unique("SKU"), parentId: catalogueId);

            // Id -1 is the root level, and the three roots come in this order. Ids 1 and 2 below
            // are the Orders and Marketing roots, whose children are fixed entries rather than
            // content.
            Assert.Equal(new[] { "Catalogues", "Orders", "Marketing" }, editor.Get(tree + "GetNodes?id=-1").Select(n => (string)n["Name"]));
            var orders = editor.Get(tree + "GetNodes?id=1");
            Assert.Equal(new[] { "Orders Awaiting Dispatch", "Shipped Orders", "Cancelled Orders" }, orders.Select(n => (string)n["Name"]));
            // Fixed entries carry a route into the tools section built from the root and entry
            // names.
            Assert.Equal("elvavelCommerce/elvavelTools/landing/orders-shippedOrders", (string)orders[1]["RoutePath"]);
            Assert.Equal(new[] { "Active Campaigns", "Expired Campaigns" }, editor.Get(tree + "GetNodes?id=2").Select(n => (string)n["Name"]));
            var children = editor.Get(tree + "GetNodes?id=" + catalogueId);
            // A catalogue's children come from content, so the only child is the one product saved
            // under it.
            Assert.Equal(product.ToString(), (string)children.Single()["Id"]);
            Assert.Contains(editor.Get(tree + "GetNodes?id=1100"), n => (int)n["Id"] == catalogueId);

            // Fixed nodes get no menu items. Content nodes get these four actions, in this order.
            Assert.Empty(editor.Get(tree + "GetMenu?id=1")["Items"]);
            Assert.Equal(new[] { "create", "delete", "move", "copy" }, editor.Get(tree + "GetMenu?id=" + product)["Items"].Select(i => (string)i["Alias"]));
            // The plug-in's roots appear only in its own tree, never in Umbraco's content tree.
            Assert.DoesNotContain(editor.Get(Backoffice + "UmbracoTrees/ContentTree/GetNodes?id=-1"), n => (string)n["Name"] == "Catalogues");
        }

        [Fact]
        public void SavingADocumentTypeCreatesTheCataloguesRootOnlyWhenThereIsNone()
        {
            // A second site process over the same folder, so trashing its catalogues root leaves the
            // shared site's content alone (each start begins from the content data file).
            using (Site.StartAnother(8082, "localhost"))
            {
                var editor = Site.NewVisitor("http://localhost:8082/");
                const string roots = Backoffice + "elvavelCommerceApplication/elvavelTree/GetNodes?id=-1";
                const string saveType = Backoffice + "UmbracoApi/ContentType/PostSave";

                // Saving the category document type while a catalogues root exists leaves that
                // root alone, so the first root is still 1100.
                editor.Post(saveType, new { alias = "elvavelCategory", name = "Category" });
                Assert.Equal("1100", (string)editor.Get(roots)[0]["Id"]);

                // Once the root is trashed, listing the roots fails with 500 until another save of
                // the type creates a new Catalogues root with a new id.
                Trash(editor, 1100);
                Assert.Equal(500, (int)editor.Send(HttpMethod.Get, roots).StatusCode);
                editor.Post(saveType, new { alias = "elvavelCategory", name = "Category" });
                var root = editor.Get(roots)[0];
                Assert.Equal("Catalogues", (string)root["Name"]);
                Assert.NotEqual("1100", (string)root["Id"]);
            }
        }

        [Fact]
        public void FirstRelationOfASiteRunsFromProductToCategory()
        {
            // A second site process (its own content), whose related products are trashed with their relations.
            using (Site.StartAnother(8082, "localhost"))
            {
                var editor = Site.NewVisitor("http://localhost:8082/");
                // Each distinct parent is trashed once, which takes its relations with it, so the
                // site starts the rest of the test with no relations at all.
                foreach (string parent in Relations(editor).Select(r => r.Split('>')[0]).Distinct().ToList())
                    Trash(editor, int.Parse(parent));
                Assert.Empty(Relations(editor));

                int category = NewCategory(editor, Unique("Cat"));
                int product = NewProduct(editor, Unique("SKU"), new[] { new { CategoriesId = category, Selected = true } });
                // A single relation, with the product first, shows the direction of the first
                // relation a site records.
                Assert.Equal(new[] { product + ">" + category }, Relations(editor));
            }
        }

        [Fact]
        public void SavingAndTrashingKeepRelationsInStep()
        {
            var editor = Site.NewVisitor();
            int first = NewProduct(editor, Unique("SKU")), second = NewProduct(editor, Unique("SKU"));
            // A category that picks two products records a product>category relation for each of
            // them.
            int category = NewCategory(editor, Unique("Cat"), new[] { new { ProductId = first, Selected = true }, new { ProductId = second, Selected = true } });
            Assert.Contains(first + ">" + category, Relations(editor));
            Assert.Contains(second + ">" + category, Relations(editor));

            // Saving the category with the first product unselected drops only that relation. The
            // second relation stays until the category is trashed.
            Save(editor, new { id = category, properties = new { elvavelProductSelector = new[] { new { ProductId = first, Selected = false } } } });
            Assert.DoesNotContain(first + ">" + category, Relations(editor));

            Trash(editor, category);
            Assert.DoesNotContain(second + ">" + category, Relations(editor));
        }

        [Fact]
        public void TrashedProductLosesEveryRelationAndAnEmptyCategorySelectorIsPassedOver()
        {
            var editor = Site.NewVisitor();
            int one = NewCategory(editor, Unique("Cat")), two = NewCategory(editor, Unique("Cat"));
            int product = NewProduct(editor, Unique("SKU"), new[] { new { CategoriesId = one, Selected = true }, new { CategoriesId = two, Selected = true } });
            // An empty category selector must save without error. The check after trashing then
            // looks for any relation that still starts with the product.
            Save(editor, new { id = product, properties = new { elvavelCategorySelector = "" } });

            Trash(editor, product);
            Assert.DoesNotContain(Relations(editor), r => r.StartsWith(product + ">"));
        }
    }
}
