/*
 * Drives the site over HTTP to check the postcode, shipping, inventory and import web services,
 * with each test starting from a fresh visitor. Two tests change database rows through Site.Sql
 * between requests to see whether the services pick up the change. The shipping test puts its rate
 * back in a finally block because every class in the site collection shares the site and its
 * database.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Postcode lookup, shipping options, stock and the catalogue import over HTTP.
    /// </summary>
    [Collection("site")]
    public class CatalogueJobsTests
    {
        /// <summary>
        /// Posts the country code for the visitor's current basket and returns the rate of the one
        /// option offered; Assert.Single fails the test if none or several come back.
        /// </summary>
        static decimal Rate(Visitor visitor, string countryCode)
        {
            return (decimal)Assert.Single(visitor.Post("api/fulfillmentwebservice/GetShippingOptions", new { countryCode }))["Rate"];
        }

        [Fact]
        public void PostcodeLookupListsTheAddressesAndReadsOneById()
        {
            var visitor = Site.NewVisitor();
            // The lookup takes a lower-case postcode and still lists two addresses, and the
            // address read by id gives the postcode back in upper case.
            var list = visitor.Post("api/postcodewebservice/GetAddressListFromPostcode", new { postcode = "zz2 4bq" });
            Assert.Equal(2, list.Count());
            Assert.Equal("Brookford", (string)list[0]["Address2"]);

            // The id comes from the list's second entry, so the two calls are checked against each
            // other rather than against a fixed address.
            var address = visitor.Post("api/postcodewebservice/GetAddressById", new { addressId = (string)list[1]["AddressID"] });
            Assert.Equal((string)list[1]["Address1"], (string)address["Address1"]);
            Assert.Equal("ZZ2 4BQ", (string)address["ZipCode"]);
            // A second line that is a locality is not the town: the city is the post town.
            Assert.Equal("Ashbury", (string)visitor.Post("api/postcodewebservice/GetAddressById", new { addressId = "54001" })["City"]);
            Assert.Empty(visitor.Post("api/postcodewebservice/GetAddressListFromPostcode", new { postcode = "ZZ5 5ZZ" }));
        }

        [Fact]
        public void ShippingOptionsFollowTheBasketsWeightAndZone()
        {
            var visitor = Site.NewVisitor();
            // Send is used instead of Post so the status can be read: with nothing in the basket
            // the service answers 500.
            Assert.Equal(500, (int)visitor.Send(HttpMethod.Post, "api/fulfillmentwebservice/GetShippingOptions", new { countryCode = "GB" }).StatusCode);

            visitor.AddLine("MUG01", 2, workflow: "basket");
            // Two mugs give 3.95 for GB, the same first band the order tests see, then 5.95 for FR
            // and 11.95 for US.
            Assert.Equal(3.95m, Rate(visitor, "GB"));
            Assert.Equal(5.95m, Rate(visitor, "FR"));
            Assert.Equal(11.95m, Rate(visitor, "US"));

            // A rate changed in the database is quoted from the next request on.
            Site.Sql("TelleNo", "UPDATE elvavelFulfillmentOption SET Rate = @p0 WHERE FulfillmentOptionID = 1", 4.25m);
            // The rate is restored in finally so a failed assertion does not leave 4.25 behind for
            // later tests that expect 3.95.
            try { Assert.Equal(4.25m, Rate(visitor, "GB")); }
            finally { Site.Sql("TelleNo", "UPDATE elvavelFulfillmentOption SET Rate = @p0 WHERE FulfillmentOptionID = 1", 3.95m); }
        }

        [Fact]
        public void StockAnswersFromTheCatalogue()
        {
            var visitor = Site.NewVisitor();
            // %7B%7D is the URL-encoded {} for no attributes; an id missing from the catalogue
            // answers false.
            Assert.True((bool)visitor.Post("api/inventorywebservice/IsInStock?productID=1130&attributes=%7B%7D"));
            Assert.False((bool)visitor.Post("api/inventorywebservice/IsInStock?productID=9999&attributes=%7B%7D"));

            // The text read back keeps its quotation marks, so the status string is compared with
            // them; an unknown sku answers Out of stock, not an error.
            Assert.Equal("\"In stock\"", (string)visitor.Post("api/inventorywebservice/GetInventoryStatusBySku", new { sku = "TS01", attributes = new { size = "L" } }));
            Assert.Equal("\"Out of stock\"", (string)visitor.Post("api/inventorywebservice/GetInventoryStatusBySku", new { sku = "NOSUCH", attributes = new { } }));
            // A lookup that fails answers an error status without the exception's text.
            var failed = visitor.Send(HttpMethod.Post, "api/inventorywebservice/GetInventoryStatusBySku", new { sku = "TS01" });
            Assert.Equal(500, (int)failed.StatusCode);
            Assert.Equal("", failed.Content.ReadAsStringAsync().Result);

            var variants = visitor.Get("api/inventorywebservice/GetInventoryDataByParentSku?parentSku=TS01");
            Assert.Equal(new[] { "S", "L" }, variants.Select(v => (string)v["Attributes"]["size"]));
        }

        [Fact]
        public void ImportAddsCskProductsOnceAndOverwritesThemOnlyWhenAsked()
        {
            var visitor = Site.NewVisitor();
            JToken[] imported = null;
            // Each call runs the import and then replaces imported with the catalogue's CSK-
            // products, so the assertions after it always see the result of the last import.
            System.Action<bool> import = overwrite =>
            {
                visitor.Post("api/importwebservice/Import", new { ProviderName = "cskProvider", Overwrite = overwrite });
                imported = visitor.Get("api/catalogue/GetAllProducts").Where(p => ((string)p["Sku"]).StartsWith("CSK-")).ToArray();
            };

            import(false);
            Assert.Equal(new[] { "CSK-1001", "CSK-1002", "CSK-1003" }, imported.Select(p => (string)p["Sku"]).OrderBy(s => s));
            // In the CSK database this reprices CSK-1002 to 7.25 and adds CSK-1004 with ourPrice
            // 15, retailPrice 18, weight 1, height NULL, length 60 and width 40.
            Site.Sql("CSK", "UPDATE CSK_Store_Product SET ourPrice = @p0 WHERE sku = @p1; " +
                "INSERT INTO CSK_Store_Product (sku, productName, Descriptors, ourPrice, retailPrice, weight, height, length, width, createdOn) " +
                "VALUES (@p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                7.25m, "CSK-1002", "CSK-1004", "Jute Mat", "Door mat", 15m, 18m, 1m, System.DBNull.Value, 60m, 40m, new System.DateTime(2012, 3, 3));

            // Existing products are left as they are, new ones after them still come in (a NULL
            // height as 0).
            import(false);
            Assert.Equal(4, imported.Length);
            Assert.Equal(0m, (decimal)imported.Single(p => (string)p["Sku"] == "CSK-1004")["Height"]);
            // CSK-1002 keeps the 8.95 it came in with, not the 7.25 now in the source, because
            // Overwrite was false.
            Assert.Equal(8.95m, (decimal)imported.Single(p => (string)p["Sku"] == "CSK-1002")["Price"]);
            import(true);
            Assert.Equal(4, imported.Length);
            // With Overwrite true the count stays at four, so products are updated in place, and
            // CSK-1002 now has the source's 7.25.
            Assert.Equal(7.25m, (decimal)imported.Single(p => (string)p["Sku"] == "CSK-1002")["Price"]);

            // The provider does not import to a destination, and there is no provider of that name:
            // the controller answers with an error.
            Assert.Equal(500, (int)visitor.Send(HttpMethod.Post, "api/importwebservice/ImportToDestination", new { ProviderName = "cskProvider", Destination = 1101 }).StatusCode);
            Assert.Equal(500, (int)visitor.Send(HttpMethod.Post, "api/importwebservice/Import", new { ProviderName = "csk" }).StatusCode);
        }
    }
}
