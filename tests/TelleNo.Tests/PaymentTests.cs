/*
 * Drives the shop's payment web service over HTTP against local PayPal and SagePay services on
 * ports 8092 and 8093. Basket fills a visitor's order, and the tests then act as the gateways.
 * Verify primes the PayPal service to answer VERIFIED for one txn_id before Ipn posts the
 * notification. Registration reads back what the SagePay service issued, so Notify can sign a
 * notification with its security key. Post carries the form posts, and Order reads the order back,
 * so its OrderStatusID, Transactions and mails show what the site did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    [Collection("site")]
    public class PaymentTests
    {
        const string Api = "api/paymentgatewaywebservice/";
        /// <summary>
        /// Shared by Post and Registration for calls made outside any visitor session, such as
        /// gateway notifications to the site and queries to the gateway services.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

        [Fact]
        public void GatewayDetailsArePayPalsWithAbsoluteUrlsAndSagePaysNotSupported()
        {
            var visitor = Site.NewVisitor();
            var details = visitor.Get(Api + "GetDetails?providerName=PayPalPaymentGatewayProvider");
            Assert.Equal("http://localhost:8092/cgi-bin/webscr", (string)details["Url"]);
            Assert.Equal("shop@localhost", (string)details["Business"]);
            // NotifyUrl must be Site.Url plus the very endpoint that Ipn posts notifications to.
            Assert.Equal(Site.Url + "api/paymentgatewaywebservice/ValidatePayPalPayment", (string)details["NotifyUrl"]);

            var sagePay = visitor.Send(HttpMethod.Get, Api + "GetDetails?providerName=SagePayPaymentGatewayProvider");
            Assert.Equal(500, (int)sagePay.StatusCode);
            Assert.Contains("NotSupportedException", sagePay.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PayPalIpnPaysTheOrderOnlyWhenVerifiedCompletedAndTheAmountMatches()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Pat", "Payer");
            Assert.True(visitor.SignIn(email));
            var order = Basket(visitor);
            // One dictionary serves all three notifications: Ipn overwrites txn_id and mc_gross
            // each time, while custom keeps the OrderGUID that links them to this order.
            var ipn = new Dictionary<string, string> { { "custom", (string)order["OrderGUID"] }, { "payment_status", "Completed" } };

            // The stand-in answers INVALID: recorded, not paid.
            Ipn(ipn, "INV-" + order["OrderID"], (string)order["OrderTotal"]);
            // VERIFIED by the test's own call, but the amount differs: not paid.
            Verify("AMT-" + order["OrderID"]);
            Ipn(ipn, "AMT-" + order["OrderID"], "1.00");
            // Status 1 shows that neither the INVALID answer nor the 1.00 amount changed the
            // order.
            Assert.Equal(1, (int)Order(visitor, order)["OrderStatusID"]);

            Verify("OK-" + order["OrderID"]);
            Ipn(ipn, "OK-" + order["OrderID"], (string)order["OrderTotal"]);
            var paid = Order(visitor, order);
            Assert.Equal(3, (int)paid["OrderStatusID"]);
            // Transactions are keyed by GatewayIdentifier, which holds each txn_id; distinct
            // prefixes keep ToDictionary from throwing on a duplicate key.
            var notes = paid["Transactions"].ToDictionary(t => (string)t["GatewayIdentifier"], t => (string)t["Notes"]);
            Assert.Equal("IPN Verification INVALID", notes["INV-" + order["OrderID"]]);
            Assert.Equal("IPN Verification VERIFIED", notes["OK-" + order["OrderID"]]);
            // Only the paid order's notification confirms it by e-mail.
            string mail = Assert.Single(Site.Mails(email, 1));
            Assert.True(mail.Contains("Pat Payer") && mail.Contains((string)order["OrderNumber"]));

            // A site whose culture writes decimals with a comma reads PayPal's amount all the same.
            string copy = Site.CopyOfSite(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comma-site"), "Web.config",
                config => config.Replace("<system.web>", "<system.web><globalization culture=\"de-DE\" />"));
            // The copy on port 8084 is stopped when the block ends; Ipn's last argument sends the
            // notification to it instead of Site.Url.
            using (Site.StartAnother(8084, "localhost", copy))
            {
                var shopper = Site.NewVisitor("http://localhost:8084/");
                var comma = Basket(shopper);
                Verify("DE-" + comma["OrderID"]);
                Ipn(new Dictionary<string, string> { { "custom", (string)comma["OrderGUID"] }, { "payment_status", "Completed" } }, "DE-" + comma["OrderID"], (string)comma["OrderTotal"], "http://localhost:8084/");
                Assert.Equal(3, (int)Order(shopper, comma)["OrderStatusID"]);
            }
        }

        [Fact]
        public void SagePayRegistrationStoresTheTransactionAndAnswersTheNextUrlOrTheFailureUrl()
        {
            var visitor = Site.NewVisitor();
            Assert.True(visitor.SignIn(visitor.Register("Pat", "Payer")));
            var order = Basket(visitor);
            // The last path segment of the returned NextURL is the VPSTxId, stored as the
            // transaction's GatewayIdentifier and used by Registration to fetch the record.
            string next = (string)visitor.Post(Api + "RegisterTransactionWithSagePay");
            Assert.StartsWith("http://localhost:8093/pay/", next);
            var stored = Order(visitor, order)["Transactions"].Single();
            Assert.Equal(next.Split('/').Last(), (string)stored["GatewayIdentifier"]);
            // The notes keep the issued security key, the one Notify's signature must use.
            Assert.Contains("&securitykey=" + Registration(next)["SecurityKey"], (string)stored["Notes"]);
            // The basket sent carries each unit's own tax.
            Assert.Contains("<quantity>2</quantity><unitNetAmount>8.50</unitNetAmount><unitTaxAmount>1.70</unitTaxAmount><unitGrossAmount>10.20</unitGrossAmount><totalGrossAmount>20.40</totalGrossAmount>", Registration(next)["BasketXML"]);

            // A large basket to an address without a county: amounts without thousands separators.
            var large = Site.NewVisitor();
            // 120 units at 10.20 each give the 1224.00 expected below.
            large.AddLine("MUG01", 120, workflow: "basket");
            large.GiveAddresses("Pat", "Payer", countyState: null);
            Assert.Contains("<totalGrossAmount>1224.00</totalGrossAmount>", Registration((string)large.Post(Api + "RegisterTransactionWithSagePay"))["BasketXML"]);

            // An empty basket's zero amount is refused by the gateway.
            var empty = Site.NewVisitor().GiveAddresses("Pat", "Payer");
            // The test endpoint takes the OrderGUID as a JSON string, hence the quotes; a refused
            // registration answers the relative /paymentfailed path instead of a NextURL.
            Assert.Equal("/paymentfailed", (string)visitor.Post(Api + "RegisterTransactionWithSagePayTest", "\"" + empty["OrderGUID"] + "\""));
        }

        [Fact]
        public void SagePayNotificationPaysOnAGoodSignatureAndContinuesTheCheckout()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Pat", "Payer");
            Assert.True(visitor.SignIn(email));
            var order = Basket(visitor);
            visitor.Post("api/checkoutwebservice/StartCheckout");
            visitor.Post("api/checkoutwebservice/CheckoutStep", new { operation = "NEXT" });
            // Two NEXT steps bring the checkout to payment, so the accepted notification below can
            // redirect to its confirmation page.
            Assert.Equal("payment", (string)visitor.Post("api/checkoutwebservice/CheckoutStep", new { operation = "NEXT" }));
            var registration = Registration((string)visitor.Post(Api + "RegisterTransactionWithSagePayTest", "\"" + order["OrderGUID"] + "\""));

            // A wrong key yields the mismatch detail, and ABORT with the right key redirects to
            // the cancelled page; both answer INVALID and leave the order at status 1.
            Assert.StartsWith("Status=INVALID\nRedirectURL=www.shop.example&StatusDetail=Security Key does not match", Notify(registration, "OK", "WRONGKEY"));
            Assert.Equal("Status=INVALID\nRedirectURL=http://localhost:8080/paymentcancelled", Notify(registration, "ABORT", registration["SecurityKey"]));
            Assert.Equal(1, (int)Order(visitor, order)["OrderStatusID"]);

            Assert.Equal("Status=OK\nRedirectURL=http://localhost:8080/checkout/confirmation?orderguid=" + order["OrderGUID"],
                Notify(registration, "OK", registration["SecurityKey"]));
            var paid = Order(visitor, order);
            Assert.Equal(3, (int)paid["OrderStatusID"]);
            Assert.Equal("Sage Pay Verification Completed", (string)paid["Transactions"].Single()["Notes"]);
            Assert.Contains(Site.Mails(email, 1), m => m.Contains((string)order["OrderNumber"]));
        }

        /// <summary>Two mugs, the shipping option and billing and shipping addresses.</summary>
        static JToken Basket(Visitor visitor)
        {
            visitor.AddLine("MUG01", 2, workflow: "basket");
            var option = visitor.Post("api/fulfillmentwebservice/GetShippingOptions", new { countryCode = "GB" }).First();
            visitor.Post("api/orderwebservice/SetFulfillmentOption", new { shippingOption = option, executeWorkflow = "basket" });
            // GiveAddresses returns the order token whose OrderID, OrderGUID, OrderTotal and
            // OrderNumber the tests read.
            return visitor.GiveAddresses("Pat", "Payer");
        }

        /// <summary>Pays the order through PayPal's IPN, the stand-in set to verify it by the test's own call.</summary>
        internal static void PayByPayPal(JToken order)
        {
            // Verifying first and sending the full OrderTotal meets both conditions the IPN test
            // shows are needed for payment.
            string txnId = "PAID-" + order["OrderID"];
            Verify(txnId);
            Ipn(new Dictionary<string, string> { { "custom", (string)order["OrderGUID"] }, { "payment_status", "Completed" } }, txnId, (string)order["OrderTotal"]);
        }

        static JToken Order(Visitor visitor, JToken order)
        {
            return visitor.Get("api/orderwebservice/GetOrderById?orderId=" + order["OrderID"]);
        }

        /// <summary>
        /// Blocks on the response; a non-success status fails the calling test with URL, status
        /// code and body in the message.
        /// </summary>
        static string Post(string url, IDictionary<string, string> form)
        {
            var response = Http.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, url + " answered " + (int)response.StatusCode + ": " + text);
            return text;
        }

        static void Verify(string txnId)
        {
            // Makes the PayPal service answer VERIFIED for this txn_id; ids never passed here,
            // like the INV- one, are answered INVALID.
            Assert.Equal("OK", Post("http://localhost:8092/_stand-in/verify?txn_id=" + txnId, new Dictionary<string, string>()));
        }

        static void Ipn(IDictionary<string, string> ipn, string txnId, string gross, string site = Site.Url)
        {
            // Writes into the caller's dictionary; Site.Url can be the default above only because
            // it is a constant.
            ipn["txn_id"] = txnId;
            ipn["mc_gross"] = gross;
            Post(site + Api + "ValidatePayPalPayment", ipn);
        }

        /// <summary>What the SagePay stand-in issued for the registration whose NextURL is given.</summary>
        static Dictionary<string, string> Registration(string nextUrl)
        {
            // Lines are Key=Value; splitting at the first '=' keeps values containing '=' whole,
            // empty lines are dropped, and a repeated key makes ToDictionary throw.
            return Http.GetStringAsync("http://localhost:8093/_stand-in/transaction?VPSTxId=" + nextUrl.Split('/').Last()).Result
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
        }

        /// <summary>Sends SagePay's notification for a registration, signed with the given key.</summary>
        static string Notify(Dictionary<string, string> registration, string status, string securityKey)
        {
            var form = new Dictionary<string, string>
            {
                { "VPSProtocol", "3.00" }, { "TxType", "PAYMENT" }, { "VendorTxCode", registration["VendorTxCode"] }, { "VPSTxId", registration["VPSTxId"] },
                { "Status", status }, { "TxAuthNo", "4711" }, { "CardType", "VISA" }, { "Last4Digits", "0006" }
            };
            // Fields are joined in this order with the literal telleno before the key;
            // BitConverter gives uppercase hex pairs joined by dashes, which are stripped.
            string signed = form["VPSTxId"] + form["VendorTxCode"] + status + form["TxAuthNo"] + "telleno" + securityKey + form["CardType"] + form["Last4Digits"];
            using (var md5 = MD5.Create())
                form["VPSSignature"] = BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(signed))).Replace("-", "");
            return Post(Site.Url + Api + "HandleSagePayNotification", form);
        }
    }
}
