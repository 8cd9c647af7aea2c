/*
 * Checks two ways the site starts through the shared site fixture. A first-time visitor gets a new
 * basket in GBP with no lines. A second site process that answers for a host other than localhost
 * fails with the licence-activation message, because its services have not loaded yet.
 */
using System.Net.Http;
using Xunit;

namespace TelleNo.Tests
{
    [Collection("site")]
    public class StartTests
    {
        [Fact]
        public void NewVisitorGetsAnEmptyBasketInTheDefaultCurrency()
        {
            var basket = Site.NewVisitor().Get("api/orderwebservice/GetCurrentCustomerOrder");
            // An OrderID above zero shows that the first request created a basket order for the
            // visitor.
            Assert.True((int)basket["OrderID"] > 0);
            Assert.Equal("Basket", (string)basket["OrderStatus"]["Name"]);
            Assert.Equal("GBP", (string)basket["Currency"]["IsoCode"]);
            Assert.Empty(basket["OrderLines"]);
        }

        [Fact]
        public void FreshSiteRefusesAHostThatIsNotLocalhostWithoutAKey()
        {
            // A second site process over the same folder, whose services have not loaded yet.
            using (Site.StartAnother(8081, "127.0.0.1"))
            {
                var response = Site.NewVisitor("http://127.0.0.1:8081/").Send(HttpMethod.Get, "api/orderwebservice/GetCurrentCustomerOrder");
                Assert.Equal(500, (int)response.StatusCode);
                // The body is compared with the message constant itself, so rewording the message
                // does not break this test.
                Assert.Contains(TelleNo.Messages.LicenseActivationError, response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
