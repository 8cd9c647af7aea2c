/*
 * Exercises the order web service through visitors of the running site: lines, quantities and
 * prices, shipping bands and zones, addresses, coupon codes, shipping options, reading orders and
 * their statuses, notes and dispatch. PaidOrder gives a registered customer an order paid through
 * PaymentTests, and the note and dispatch tests then read the mails the site sends to that
 * customer. Amounts follow from the site's catalogue and shipping rates, such as 8.50 a mug and
 * 3.95 or 6.95 for GB shipping.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    [Collection("site")]
    public class OrderTests
    {
        const string Api = "api/orderwebservice/";

        /// <summary>
        /// Single fails if the sku has no line or several lines, so callers also check that a
        /// repeated sku is kept on one line.
        /// </summary>
        static JToken Line(JToken order, string sku)
        {
            return order["OrderLines"].Single(l => (string)l["Sku"] == sku);
        }

        static JToken Order(Visitor visitor, int orderId)
        {
            return visitor.Get(Api + "GetOrderById?orderId=" + orderId);
        }

        /// <summary>
        /// A registered customer's basket with its addresses, paid through PayPal; returns its id, and
        /// the customer's e-mail address in email.
        /// </summary>
        static int PaidOrder(Visitor visitor, out string email)
        {
            // Register comes first, so the order belongs to a registered customer; GiveAddresses
            // returns the basket with its addresses, which PayByPayPal then pays.
            email = visitor.Register("Ada", "Lovelace");
            visitor.AddLine("CAP01", 1);
            var order = visitor.GiveAddresses("Ada", "Lovelace");
            PaymentTests.PayByPayPal(order);
            return (int)order["OrderID"];
        }

        [Fact]
        public void AddOrderLineAddsProductsAndVariantsPricedPerLine()
        {
            var visitor = Site.NewVisitor();
            visitor.AddLine("MUG01", 2);
            // The size attribute picks the variant, whose line takes the sku TS01-L.
            var basket = visitor.AddLine("TS01", 1, new { size = "L" }, "basket");

            Assert.NotEqual(Guid.Empty, (Guid)basket["OrderGUID"]);
            Assert.Equal(17.00m, (decimal)Line(basket, "MUG01")["Total"]);
            // The large variant: its suffix and price adjustment; the line total is its own, not the basket's.
            Assert.Equal(22.50m, (decimal)Line(basket, "TS01-L")["PricePaid"]);
            Assert.Equal(22.50m, (decimal)Line(basket, "TS01-L")["Total"]);
            // 39.50 is the mugs' 17.00 plus the variant's 22.50.
            Assert.Equal(39.50m, (decimal)basket["SubTotal"]);
            Assert.Equal(3.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AddingTheSameSkuAgainAddsQuantityAndRepricesLineAndShipping()
        {
            var visitor = Site.NewVisitor();
            visitor.AddLine("MUG01", 2);
            // Adding 3 more mugs lands on the existing line: quantity 5, and 5 × 8.50 = 42.50.
            var basket = visitor.AddLine("MUG01", 3);

            Assert.Equal(5, (int)Line(basket, "MUG01")["Quantity"]);
            Assert.Equal(42.50m, (decimal)Line(basket, "MUG01")["Total"]);
            // 2 kg or more is the second band.
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AddingAnUnknownSkuAnswersTheControllersError()
        {
            // Send is used so the failure status and body can be read; the arguments are wrapped
            // in jsonArguments.
            var response = Site.NewVisitor().Send(HttpMethod.Post, Api + "AddOrderLine",
                new { jsonArguments = new { sku = "NOSUCHSKU", quantity = 1, attributes = new { }, executeWorkflow = "" } });

            Assert.Equal(500, (int)response.StatusCode);
            // Unlike the inventory service's empty failure body, this one carries the controller's
            // error text.
            Assert.Contains("Product is null", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void LineQuantityChangesAndRemovalsRepriceTheBasketDownToEmpty()
        {
            var visitor = Site.NewVisitor();
            visitor.AddLine("CAP01", 1);
            var basket = visitor.AddLine("MUG01", 1);
            int mug = (int)Line(basket, "MUG01")["OrderLineID"], cap = (int)Line(basket, "CAP01")["OrderLineID"];

            // Setting quantity 5 directly prices the same as adding 5 mugs: 42.50 and the 6.95
            // band.
            visitor.Post(Api + "UpdateOrderLineQuantity", new { orderLineId = mug, quantity = 5 });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(42.50m, (decimal)Line(basket, "MUG01")["Total"]);
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);

            visitor.Post(Api + "DeleteOrderLine", new { orderLineId = mug });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(new[] { "CAP01" }, basket["OrderLines"].Select(l => (string)l["Sku"]));
            // With only the cap left, shipping drops back to the first band.
            Assert.Equal(3.95m, (decimal)basket["ShippingAmount"]);

            // The last line gone, no shipping charge is left on the basket.
            visitor.Post(Api + "DeleteOrderLine", new { orderLineId = cap });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Empty(basket["OrderLines"]);
            Assert.Equal(0m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AddressesAreStoredOnTheBasketAndShippingFollowsTheShippingCountry()
        {
            var visitor = Site.NewVisitor();
            visitor.Post(Api + "AddShippingAddress", new { FirstName = "Ada", LastName = "Lovelace", Phone = "0113", Address1 = "1 Rue de Rivoli", City = "Paris", Country = "FR", ZipCode = "75001" });
            // AddBillingAddress returns the basket, so both address ids can be read from its
            // reply.
            var basket = visitor.Post(Api + "AddBillingAddress", new { FirstName = "Ada", LastName = "Byron", Address1 = "1 High St", City = "Leeds", Country = "GB", ZipCode = "LS1 1AA" });
            Assert.NotEqual((int)basket["ShippingAddressID"], (int)basket["BillingAddressID"]);

            // Shipping is worked out when a line is added, here for the FR shipping address rather
            // than the GB billing one.
            basket = visitor.AddLine("MUG01", 1);
            Assert.Equal("Paris", (string)basket["ShippingAddress"]["City"]);
            Assert.Equal("Byron", (string)basket["BillingAddress"]["LastName"]);
            // France is zone 1: its first band, not Great Britain's 3.95.
            Assert.Equal(5.95m, (decimal)basket["ShippingAmount"]);

            // A new default address is stored once and takes over from the default before it.
            var home = new { FirstName = "Ada", LastName = "Lovelace", Address1 = "1 High St", City = "Leeds", Country = "GB", ZipCode = "LS1 1AA", IsShippingDefault = true };
            visitor.Post(Api + "AddShippingAddress", home);
            // The same address is posted twice, and the checks use the basket returned by the
            // second call.
            basket = visitor.Post(Api + "AddShippingAddress", home);
            string addresses = "SELECT COUNT(*) FROM elvavelAddress WHERE UserName = @p0", defaults = addresses + " AND IsShippingDefault = 1";
            // Counts are taken straight from the database for the basket's user name, which this
            // anonymous visitor's basket also carries.
            Assert.Equal(4, Convert.ToInt32(Site.Sql("TelleNo", addresses, (string)basket["UserName"])));
            Assert.Equal(1, Convert.ToInt32(Site.Sql("TelleNo", defaults, (string)basket["UserName"])));
            // The single default row is the one the basket now uses as its shipping address.
            Assert.Equal(1, Convert.ToInt32(Site.Sql("TelleNo", defaults + " AND AddressID = @p1", (string)basket["UserName"], (int)basket["ShippingAddressID"])));
        }

        [Fact]
        public void VisitorReadsTheBasketAndOnlyTheirOwnOrders()
        {
            var visitor = Site.NewVisitor();
            int paid = PaidOrder(visitor, out _);
            int basket = (int)visitor.Get(Api + "GetCurrentCustomerOrder")["OrderID"];
            // Another visitor's basket exists at the same time, and the list must still hold only
            // this visitor's paid order and open basket.
            Site.NewVisitor().Get(Api + "GetCurrentCustomerOrder");

            Assert.NotEqual(paid, basket);
            // The list is sorted before comparing, so the order the service returns does not
            // matter.
            Assert.Equal(new[] { paid, basket }, visitor.Get(Api + "GetCurrentCustomerOrders").Select(o => (int)o["OrderID"]).OrderBy(i => i));
        }

        [Fact]
        public void CouponCodeIsStoredAndAnEmptyOneIgnored()
        {
            var visitor = Site.NewVisitor();
            visitor.AddLine("CAP01", 1);
            visitor.Post(Api + "AssignCouponCode", new { couponCode = "SPRING" });
            // The empty code is posted after SPRING and must not clear it.
            visitor.Post(Api + "AssignCouponCode", new { couponCode = "" });

            Assert.Equal("SPRING", (string)visitor.Get(Api + "GetCurrentCustomerOrder")["CouponCode"]);
        }

        [Fact]
        public void ChosenShippingOptionIsCharged()
        {
            var visitor = Site.NewVisitor();
            visitor.AddLine("CAP01", 1);
            visitor.Post(Api + "SetFulfillmentOption", new { shippingOption = new { FulfillmentOptionID = 2, Rate = 6.95m }, executeWorkflow = "basket" });

            var basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(2, (int)basket["FulfillmentOptionID"]);
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);

            // Without a workflow to run after it, the option is charged all the same.
            visitor.Post(Api + "SetFulfillmentOption", new { shippingOption = new { FulfillmentOptionID = 3, Rate = 5.95m } });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(3, (int)basket["FulfillmentOptionID"]);
            Assert.Equal(5.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AdminReadsOrdersByIdStatusAndAll()
        {
            var visitor = Site.NewVisitor();
            int paid = PaidOrder(visitor, out _);
            int basket = (int)visitor.Get(Api + "GetCurrentCustomerOrder")["OrderID"];

            Assert.Equal("Payment Received", (string)Order(visitor, paid)["OrderStatus"]["Name"]);
            Assert.Contains(basket, visitor.Get(Api + "GetAllOrders").Select(o => (int)o["OrderID"]));
            // The status filter is posted in lower case and still matches Payment Received, whose
            // id is 3.
            var received = visitor.Post(Api + "GetAllOrders", new { orderStatus = "payment received" });
            Assert.Contains(paid, received.Select(o => (int)o["OrderID"]));
            Assert.All(received, o => Assert.Equal(3, (int)o["OrderStatusID"]));
            // The comparison is ordered, so the statuses must come back in this order.
            Assert.Equal(new[] { "Basket", "Awaiting Payment", "Payment Received", "Shipped", "Cancelled" },
                visitor.Get(Api + "GetAllOrderStatus").Select(s => (string)s["Name"]));
        }

        [Fact]
        public void OrderNoteIsStoredAndMailedToTheCustomer()
        {
            var visitor = Site.NewVisitor();
            int orderId = PaidOrder(visitor, out string email);
            visitor.Post(Api + "AddNewOrderNote", new { orderID = orderId, note = "Packed with care", selected = true });

            Assert.Contains(Order(visitor, orderId)["Notes"], n => (string)n["Note"] == "Packed with care");
            // The payment confirmation first, then the note.
            Assert.Contains("<p>Dear Ada Lovelace,</p><p>Packed with care</p>", Site.Mails(email, 2)[1]);

            // With its template trashed (a second site process, its own content), a note mails
            // nothing rather than the template of the mail before it.
            using (Site.StartAnother(8082, "localhost"))
            {
                // This visitor talks to the process on port 8082, so the deletion below does not
                // touch the site the other tests use.
                var shop = Site.NewVisitor("http://localhost:8082/");
                string other = shop.Register("Ann", "Lee");
                shop.AddLine("MUG01", 1);
                int basket = (int)shop.GiveAddresses("Ann", "Lee")["OrderID"];
                shop.Post("api/customerwebservice/GenerateResetToken", new { email = other });
                Assert.True(shop.Send(HttpMethod.Delete, "umbraco/backoffice/UmbracoApi/Content/DeleteById?id=1203").IsSuccessStatusCode);
                shop.Post(Api + "AddNewOrderNote", new { orderID = basket, note = "Packed with care", selected = true });
                shop.Post("api/customerwebservice/GenerateResetToken", new { email = other });
                // Mail one is the reset sent before the deletion and mail two the reset sent after
                // the note; both being reset mails shows the note sent nothing in between.
                // resetguid=3D is resetguid= in quoted-printable.
                Assert.All(Site.Mails(other, 2), m => Assert.Contains("resetguid=3D", m));
            }
        }

        [Fact]
        public void DispatchUndispatchAndStatusChangesMailWhenShipped()
        {
            var visitor = Site.NewVisitor();
            int orderId = PaidOrder(visitor, out string email);
            // An array of one anonymous order: element 0 goes to the single-order endpoint, and
            // the whole array goes to the endpoints that take several.
            var order = new[] { new { OrderID = orderId } };

            Assert.True((bool)visitor.Post(Api + "DispatchOrder", order[0]));
            Assert.Equal(4, (int)Order(visitor, orderId)["OrderStatusID"]);
            Assert.True((bool)visitor.Post(Api + "UnDispatchOrders", order));
            // UnDispatchOrders takes the order from Shipped (4) back to Payment Received (3).
            Assert.Equal(3, (int)Order(visitor, orderId)["OrderStatusID"]);
            Assert.True((bool)visitor.Post(Api + "DispatchOrders", order));
            Assert.True((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 3 }));
            // Setting the status the order already has answers false.
            Assert.False((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 3 }));
            Assert.True((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 4 }));

            Assert.Equal(4, (int)Order(visitor, orderId)["OrderStatusID"]);
            // The payment's note and one for each change of status.
            Assert.Equal(5, Order(visitor, orderId)["Notes"].Count());
            // The first mail is the payment confirmation; the other three come from the three
            // moves to Shipped: the two dispatches and the status set to 4.
            var mails = Site.Mails(email, 4).Skip(1).ToArray();
            Assert.Equal(3, mails.Length);
            string number = (string)Order(visitor, orderId)["OrderNumber"];
            Assert.All(mails, m => Assert.Contains("Dear Ada Lovelace, order " + number + " has been shipped", m));
        }
    }
}
