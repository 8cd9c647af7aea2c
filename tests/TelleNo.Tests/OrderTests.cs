using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    [Collection("site")]
    public class OrderTests
    {
        const string Api = "api/orderwebservice/";

        static JToken Add(Visitor visitor, string sku, int quantity, object attributes = null, string executeWorkflow = "")
        {
            return visitor.Post(Api + "AddOrderLine", new { jsonArguments = new { sku, quantity, attributes = attributes ?? new { }, executeWorkflow } });
        }

        static JToken Line(JToken order, string sku)
        {
            return order["OrderLines"].Single(l => (string)l["Sku"] == sku);
        }

        static JToken Order(Visitor visitor, int orderId)
        {
            return visitor.Get(Api + "GetOrderById?orderId=" + orderId);
        }

        /// <summary>
        /// Runs a statement on the stand-in database (@p0, @p1, ... are the values) and returns the
        /// first column of its first row.
        /// </summary>
        static object Sql(string sql, params object[] values)
        {
            using (var connection = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=TelleNo;User ID=sa;Password=x;Encrypt=False"))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A visitor's basket turned into a paid order (addresses, e-mail and a transaction, as the
        /// payment jobs leave it); returns its id, and the customer's e-mail address in email.
        /// </summary>
        static int PaidOrder(Visitor visitor, out string email)
        {
            int orderId = (int)Add(visitor, "CAP01", 1)["OrderID"];
            email = Guid.NewGuid().ToString("N") + "@example.com";
            int addressId = Convert.ToInt32(Sql("INSERT INTO elvavelAddress (IsBillingDefault, IsShippingDefault, FirstName, LastName, Address1, City, Country, ZipCode, CreatedOn) " +
                "VALUES (0, 0, @p0, @p1, @p2, @p3, @p4, @p5, @p6); SELECT CAST(SCOPE_IDENTITY() AS int)", "Ada", "Lovelace", "1 Main St", "London", "GB", "SW1A 1AA", DateTime.Now));
            Sql("UPDATE elvavelOrder SET ShippingAddressID = @p0, BillingAddressID = @p0, Email = @p1, OrderStatusID = 3 WHERE OrderID = @p2", addressId, email, orderId);
            Sql("INSERT INTO elvavelTransaction (GatewayIdentifier, OrderID, TransactionDate, TransactionType, Amount, CreatedOn, ModifiedOn) VALUES (@p0, @p1, @p2, @p3, @p4, @p2, @p2)",
                "GW-" + orderId, orderId, DateTime.Now, "PayPal", 15.95m);
            return orderId;
        }

        /// <summary>
        /// The e-mails the SMTP stand-in received for this address.
        /// </summary>
        static string[] Mails(string email, int count)
        {
            string folder = Path.Combine(Site.Root, "site/App_Data/run/mail");
            string[] mails = new string[0];
            for (int i = 0; i < 50 && mails.Length < count; i++, Thread.Sleep(100))
                mails = Directory.GetFiles(folder).Select(File.ReadAllText).Where(m => m.Contains("X-Envelope-To: <" + email + ">")).ToArray();
            return mails;
        }

        [Fact]
        public void AddOrderLineAddsProductsAndVariantsPricedPerLine()
        {
            var visitor = Site.NewVisitor();
            Add(visitor, "MUG01", 2);
            var basket = Add(visitor, "TS01", 1, new { size = "L" }, "basket");

            Assert.NotEqual(Guid.Empty, (Guid)basket["OrderGUID"]);
            Assert.Equal(17.00m, (decimal)Line(basket, "MUG01")["Total"]);
            // The large variant: its suffix and price adjustment; the line total is its own, not the basket's.
            Assert.Equal(22.50m, (decimal)Line(basket, "TS01-L")["PricePaid"]);
            Assert.Equal(22.50m, (decimal)Line(basket, "TS01-L")["Total"]);
            Assert.Equal(39.50m, (decimal)basket["SubTotal"]);
            Assert.Equal(3.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AddingTheSameSkuAgainAddsQuantityAndRepricesLineAndShipping()
        {
            var visitor = Site.NewVisitor();
            Add(visitor, "MUG01", 2);
            var basket = Add(visitor, "MUG01", 3);

            Assert.Equal(5, (int)Line(basket, "MUG01")["Quantity"]);
            Assert.Equal(42.50m, (decimal)Line(basket, "MUG01")["Total"]);
            // 2 kg or more is the second band.
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AddingAnUnknownSkuAnswersTheControllersError()
        {
            var response = Site.NewVisitor().Send(HttpMethod.Post, Api + "AddOrderLine",
                new { jsonArguments = new { sku = "NOSUCHSKU", quantity = 1, attributes = new { }, executeWorkflow = "" } });

            Assert.Equal(500, (int)response.StatusCode);
            Assert.Contains("Product is null", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void LineQuantityChangesAndRemovalsRepriceTheBasketDownToEmpty()
        {
            var visitor = Site.NewVisitor();
            Add(visitor, "CAP01", 1);
            var basket = Add(visitor, "MUG01", 1);
            int mug = (int)Line(basket, "MUG01")["OrderLineID"], cap = (int)Line(basket, "CAP01")["OrderLineID"];

            visitor.Post(Api + "UpdateOrderLineQuantity", new { orderLineId = mug, quantity = 5 });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(42.50m, (decimal)Line(basket, "MUG01")["Total"]);
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);

            visitor.Post(Api + "DeleteOrderLine", new { orderLineId = mug });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(new[] { "CAP01" }, basket["OrderLines"].Select(l => (string)l["Sku"]));
            Assert.Equal(3.95m, (decimal)basket["ShippingAmount"]);

            // The last line gone, no shipping charge is left on the basket.
            visitor.Post(Api + "DeleteOrderLine", new { orderLineId = cap });
            basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Empty(basket["OrderLines"]);
            Assert.Equal(0m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void VisitorReadsTheBasketAndOnlyTheirOwnOrders()
        {
            var visitor = Site.NewVisitor();
            int paid = PaidOrder(visitor, out _);
            int basket = (int)visitor.Get(Api + "GetCurrentCustomerOrder")["OrderID"];
            Site.NewVisitor().Get(Api + "GetCurrentCustomerOrder");

            Assert.NotEqual(paid, basket);
            Assert.Equal(new[] { paid, basket }, visitor.Get(Api + "GetCurrentCustomerOrders").Select(o => (int)o["OrderID"]).OrderBy(i => i));
        }

        [Fact]
        public void CouponCodeIsStoredAndAnEmptyOneIgnored()
        {
            var visitor = Site.NewVisitor();
            Add(visitor, "CAP01", 1);
            visitor.Post(Api + "AssignCouponCode", new { couponCode = "SPRING" });
            visitor.Post(Api + "AssignCouponCode", new { couponCode = "" });

            Assert.Equal("SPRING", (string)visitor.Get(Api + "GetCurrentCustomerOrder")["CouponCode"]);
        }

        [Fact]
        public void ChosenShippingOptionIsCharged()
        {
            var visitor = Site.NewVisitor();
            Add(visitor, "CAP01", 1);
            visitor.Post(Api + "SetFulfillmentOption", new { shippingOption = new { FulfillmentOptionID = 2, Rate = 6.95m }, executeWorkflow = "basket" });

            var basket = visitor.Get(Api + "GetCurrentCustomerOrder");
            Assert.Equal(2, (int)basket["FulfillmentOptionID"]);
            Assert.Equal(6.95m, (decimal)basket["ShippingAmount"]);
        }

        [Fact]
        public void AdminReadsOrdersByIdStatusAndAll()
        {
            var visitor = Site.NewVisitor();
            int paid = PaidOrder(visitor, out _);
            int basket = (int)visitor.Get(Api + "GetCurrentCustomerOrder")["OrderID"];

            Assert.Equal("Payment Received", (string)Order(visitor, paid)["OrderStatus"]["Name"]);
            Assert.Contains(basket, visitor.Get(Api + "GetAllOrders").Select(o => (int)o["OrderID"]));
            var received = visitor.Post(Api + "GetAllOrders", new { orderStatus = "payment received" });
            Assert.Contains(paid, received.Select(o => (int)o["OrderID"]));
            Assert.All(received, o => Assert.Equal(3, (int)o["OrderStatusID"]));
            Assert.Equal(new[] { "Basket", "Awaiting Payment", "Payment Received", "Shipped", "Cancelled" },
                visitor.Get(Api + "GetAllOrderStatus").Select(s => (string)s["Name"]));
        }

        [Fact]
        public void OrderNoteIsStoredAndMailedToTheCustomer()
        {
            var visitor = Site.NewVisitor();
            int orderId = PaidOrder(visitor, out string email);
            visitor.Post(Api + "AddNewOrderNote", new { orderID = orderId, note = "Packed with care", selected = true });

            Assert.Equal("Packed with care", (string)Order(visitor, orderId)["Notes"].Single()["Note"]);
            Assert.Contains("<p>Dear Ada Lovelace,</p><p>Packed with care</p>", Mails(email, 1).Single());
        }

        [Fact]
        public void DispatchUndispatchAndStatusChangesMailWhenShipped()
        {
            var visitor = Site.NewVisitor();
            int orderId = PaidOrder(visitor, out string email);
            var order = new[] { new { OrderID = orderId } };

            Assert.True((bool)visitor.Post(Api + "DispatchOrder", order[0]));
            Assert.Equal(4, (int)Order(visitor, orderId)["OrderStatusID"]);
            Assert.True((bool)visitor.Post(Api + "UnDispatchOrders", order));
            Assert.Equal(3, (int)Order(visitor, orderId)["OrderStatusID"]);
            Assert.True((bool)visitor.Post(Api + "DispatchOrders", order));
            Assert.True((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 3 }));
            Assert.False((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 3 }));
            Assert.True((bool)visitor.Post(Api + "UpdateOrderStatus", new { orderID = orderId, orderStatusID = 4 }));

            Assert.Equal(4, (int)Order(visitor, orderId)["OrderStatusID"]);
            Assert.Equal(4, Order(visitor, orderId)["Notes"].Count());
            var mails = Mails(email, 3);
            Assert.Equal(3, mails.Length);
            Assert.All(mails, m => Assert.Contains("has been shipped", m));
        }
    }
}
