/*
 * Signs visitors up, in and out against the running site and checks what follows: the profile,
 * which basket the member ends up with and its figures, and the reset-password mail and token.
 * Baskets are compared through Figures, and reset tokens are read back from the mails the site
 * sends. The coupon test creates a campaign through PromotionTests and switches it off in finally,
 * so later tests in the shared site are not discounted.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Customers and sign-in over HTTP: members of the Umbraco stand-in, forms authentication,
    /// reset tokens mailed to the SMTP stand-in.
    /// </summary>
    [Collection("site")]
    public class CustomerTests
    {
        static JToken Basket(Visitor visitor)
        {
            return visitor.Get("api/orderwebservice/GetCurrentCustomerOrder");
        }

        /// <summary>The basket's money figures and shipping option, to compare two baskets by.</summary>
        static string Figures(JToken basket)
        {
            // Joins the six fields as name=value pairs separated by spaces, so one string
            // comparison checks all of them and shows which ones differ when it fails.
            return string.Join(" ", new[] { "SubTotal", "TaxAmount", "ShippingAmount", "FulfillmentOptionID", "DiscountAmount", "OrderTotal" }.Select(f => f + "=" + basket[f]));
        }

        /// <summary>The reset token in the last mail to this address (quoted-printable undone).</summary>
        static string MailedToken(string email)
        {
            string mail = Site.Mails(email, 1).Last();
            // Soft line breaks (= at a line end) are removed and =3D is turned back into =, then
            // the 36 hex digits and dashes after resetguid= are taken.
            return Regex.Match(Regex.Replace(mail, "=\r?\n", "").Replace("=3D", "="), "resetguid=([0-9a-f-]{36})").Groups[1].Value;
        }

        [Fact]
        public void RegisteredCustomerReadsAndUpdatesTheProfileWhileSignedIn()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Ann", "Lee");
            Assert.True(visitor.SignIn(email));

            var customer = visitor.Get("api/customerwebservice/Get");
            Assert.Equal(email, (string)customer["UserName"]);
            Assert.Equal("Ann", (string)customer["FirstName"]);
            Assert.Equal("0123", (string)customer["Telephone"]);

            // The update is posted with lower-case field names, and the profile read back
            // afterwards shows the new values.
            visitor.Post("api/customerwebservice/UpdateCustomer", new { firstname = "Anne", lastname = "Leigh", email, telephone = "0456" });
            customer = visitor.Get("api/customerwebservice/Get");
            Assert.Equal("Anne", (string)customer["FirstName"]);
            Assert.Equal("Leigh", (string)customer["LastName"]);
            Assert.Equal("0456", (string)customer["Telephone"]);

            // A member's stored mobile number is read with the rest of the profile.
            var jane = Site.NewVisitor();
            Assert.True(jane.SignIn("jane@example.com", "Password1!"));
            Assert.Equal("07700 900123", (string)jane.Get("api/customerwebservice/Get")["Mobile"]);
            // and kept when the profile is updated.
            jane.Post("api/customerwebservice/UpdateCustomer", new { firstname = "Jane", lastname = "Doe", email = "jane@example.com", telephone = "01234 567890" });
            Assert.Equal("07700 900123", (string)jane.Get("api/customerwebservice/Get")["Mobile"]);
        }

        [Fact]
        public void SignInTakesTheVisitorsBasketWithItsFiguresAndSignOutLeavesIt()
        {
            // A fresh code per run keeps this campaign from matching the coupons of other tests.
            string code = "C" + Guid.NewGuid().ToString("N");
            int campaign = PromotionTests.CouponAndSpendCampaign(code);
            try
            {
                // One visitor registers the member; a second, anonymous visitor builds the basket
                // and then signs in as that member.
                string email = Site.NewVisitor().Register("Ann", "Lee");
                var visitor = Site.NewVisitor();
                visitor.AddLine("MUG01", 2, workflow: "basket");
                visitor.Post("api/orderwebservice/AssignCouponCode", new { couponCode = code, executeWorkflow = "basket" });
                var before = Basket(visitor);

                Assert.False(visitor.SignIn(email, "wrong"));
                Assert.True(visitor.SignIn(email));
                var basket = Basket(visitor);
                // After sign-in the basket carries the member's e-mail address as both its user
                // name and its e-mail.
                Assert.Equal(email, (string)basket["UserName"]);
                Assert.Equal(email, (string)basket["Email"]);
                var line = Assert.Single(basket["OrderLines"]);
                Assert.Equal("MUG01", (string)line["Sku"]);
                Assert.Equal(2, (int)line["Quantity"]);
                // Shipping, VAT and the coupon's reward are worked out on the member's basket as they were on the visitor's.
                Assert.Equal(Figures(before), Figures(basket));
                // The one discount equals the amount PromotionTests.Percent works out for 10 on
                // this basket.
                Assert.Equal(PromotionTests.Percent(basket, 10), (decimal)basket["Discounts"].Single()["DiscountAmount"]);

                Assert.True((bool)visitor.Post("api/securitywebservice/Logout"));
                // After Logout the basket read is no longer under the member's name.
                Assert.NotEqual(email, (string)Basket(visitor)["UserName"]);
            }
            finally
            {
                PromotionTests.SwitchOff(campaign);
            }
        }

        [Fact]
        public void SignInAddsTheVisitorsLinesToTheMembersOpenBasket()
        {
            var member = Site.NewVisitor();
            string email = member.Register("Ann", "Lee");
            // The member's own open basket holds one mug before the visitor signs in with a mug
            // and a cap.
            member.SignIn(email);
            member.AddLine("MUG01", 1, workflow: "basket");

            var visitor = Site.NewVisitor();
            visitor.AddLine("MUG01", 1, workflow: "basket");
            visitor.AddLine("CAP01", 1, workflow: "basket");
            Assert.True(visitor.SignIn(email));

            // Lines of other SKUs move over, and the member's basket stays readable.
            var basket = Basket(visitor);
            var lines = basket["OrderLines"].ToDictionary(l => (string)l["Sku"], l => l);
            // The two mug lines merge into one line of quantity 2 totalling 17.00, the price of
            // two mugs added together in the order tests.
            Assert.Equal(2, (int)lines["MUG01"]["Quantity"]);
            Assert.Equal(17.00m, (decimal)lines["MUG01"]["Total"]);
            Assert.Equal(1, (int)lines["CAP01"]["Quantity"]);
            // Read by a fresh visitor: a basket still comes back with its currency after the
            // merge.
            Assert.Equal("GBP", (string)Basket(Site.NewVisitor())["Currency"]["IsoCode"]);

            // The same figures as adding those lines to a basket.
            var added = Site.NewVisitor();
            added.AddLine("MUG01", 2, workflow: "basket");
            // AddLine returns the basket after the line is added, so the second call's figures are
            // those of a basket holding two mugs and a cap.
            Assert.Equal(Figures(added.AddLine("CAP01", 1, workflow: "basket")), Figures(basket));
        }

        [Fact]
        public void ResetTokenIsMailedToAKnownMemberOnlyAndResetsThePassword()
        {
            var visitor = Site.NewVisitor();
            Assert.Equal("Nomemberfound", (string)visitor.Post("api/customerwebservice/GenerateResetToken", new { email = "nobody@example.com" }));

            string email = visitor.Register("Rita", "Reset");
            Assert.Equal("emailsent", (string)visitor.Post("api/customerwebservice/GenerateResetToken", new { email }));
            // Exactly one mail has reached this address, the reset mail just requested.
            string mail = Site.Mails(email, 1).Single();
            Assert.Contains("From: \"TelleNo Shop\" <shop@localhost>", mail);
            Assert.Contains("Subject: Reset your password", mail);
            Assert.Contains("<html><body><p>Dear Rita Reset,</p>", mail);
            Assert.DoesNotContain("{", mail);
            string token = MailedToken(email);

            // A random GUID is refused with guidsdontmatch and leaves the token usable, since the
            // next call with the mailed token succeeds.
            Assert.Equal("guidsdontmatch", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = Guid.NewGuid().ToString(), newPassword = "Other2!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = token, newPassword = "Other2!" }));
            // The old password no longer signs in, but the new one does.
            Assert.False(visitor.SignIn(email));
            Assert.True(visitor.SignIn(email, "Other2!"));
        }

        [Fact]
        public void EmptyTokenDoesNotResetAMemberWhoAskedForNone()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Ann", "Lee");
            // An empty resetGuid for a member who never asked for a token answers noguidfound, and
            // the original password still signs in.
            Assert.Equal("noguidfound", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = "", newPassword = "Taken3!" }));
            Assert.True(visitor.SignIn(email));
        }

        [Fact]
        public void SignedInCustomerKeepsTheBasketOnSigningInAgainAndChangesThePassword()
        {
            // A member whose user name is not their e-mail address, signed in by the registration.
            var visitor = Site.NewVisitor();
            // A unique user name built from 12 hex digits of a new GUID, with an e-mail address
            // built from it but different from it.
            string userName = "bob" + Guid.NewGuid().ToString("N").Substring(0, 12), email = userName + "@example.com";
            var registration = new { firstname = "Bob", lastname = "Ray", username = userName, password = Site.Password, email, telephone = "0123" };
            // AddCustomer answers a non-zero number when it registers someone and 0 when it does
            // not.
            Assert.NotEqual(0, (int)visitor.Post("api/customerwebservice/AddCustomer", registration));
            // A user name already taken registers no one, and the answer says so.
            Assert.Equal(0, (int)visitor.Post("api/customerwebservice/AddCustomer", registration));
            visitor.AddLine("MUG01", 2, workflow: "basket");
            var before = Basket(visitor);

            Assert.True(visitor.SignIn(userName));
            var basket = Basket(visitor);
            // The OrderID is the same, so the basket is kept as it was, not replaced or merged.
            Assert.Equal((int)before["OrderID"], (int)basket["OrderID"]);
            Assert.Equal(2, (int)basket["OrderLines"].Single()["Quantity"]);
            Assert.Equal(Figures(before), Figures(basket));

            // A wrong current password answers passwordsdontmatch and leaves the password as
            // Site.Password, which the next call then changes.
            Assert.Equal("passwordsdontmatch", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = "wrong", newPassword = "Changed4!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = Site.Password, newPassword = "Changed4!" }));
            visitor.Post("api/securitywebservice/Logout");
            Assert.False(visitor.SignIn(userName));
            Assert.True(visitor.SignIn(userName, "Changed4!"));
        }
    }
}
