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

        /// <summary>The reset token in the last mail to this address (quoted-printable undone).</summary>
        static string MailedToken(string email)
        {
            string mail = Site.Mails(email, 1).Last();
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

            visitor.Post("api/customerwebservice/UpdateCustomer", new { firstname = "Anne", lastname = "Leigh", email, telephone = "0456" });
            customer = visitor.Get("api/customerwebservice/Get");
            Assert.Equal("Anne", (string)customer["FirstName"]);
            Assert.Equal("Leigh", (string)customer["LastName"]);
            Assert.Equal("0456", (string)customer["Telephone"]);
        }

        [Fact]
        public void SignInTakesTheVisitorsBasketAndSignOutLeavesIt()
        {
            string email = Site.NewVisitor().Register("Ann", "Lee");
            var visitor = Site.NewVisitor();
            visitor.AddLine("MUG01", 2, workflow: "basket");

            Assert.False(visitor.SignIn(email, "wrong"));
            Assert.True(visitor.SignIn(email));
            var basket = Basket(visitor);
            Assert.Equal(email, (string)basket["UserName"]);
            Assert.Equal(email, (string)basket["Email"]);
            var line = Assert.Single(basket["OrderLines"]);
            Assert.Equal("MUG01", (string)line["Sku"]);
            Assert.Equal(2, (int)line["Quantity"]);

            Assert.True((bool)visitor.Post("api/securitywebservice/Logout"));
            Assert.NotEqual(email, (string)Basket(visitor)["UserName"]);
        }

        [Fact]
        public void SignInAddsTheVisitorsLinesToTheMembersOpenBasket()
        {
            var member = Site.NewVisitor();
            string email = member.Register("Ann", "Lee");
            member.SignIn(email);
            member.AddLine("MUG01", 1, workflow: "basket");

            var visitor = Site.NewVisitor();
            visitor.AddLine("MUG01", 1, workflow: "basket");
            visitor.AddLine("CAP01", 1, workflow: "basket");
            Assert.True(visitor.SignIn(email));

            // Lines of other SKUs move over, and the member's basket stays readable.
            var lines = Basket(visitor)["OrderLines"].ToDictionary(l => (string)l["Sku"], l => (int)l["Quantity"]);
            Assert.Equal(2, lines["MUG01"]);
            Assert.Equal(1, lines["CAP01"]);
            Assert.Equal("GBP", (string)Basket(Site.NewVisitor())["Currency"]["IsoCode"]);
        }

        [Fact]
        public void ResetTokenIsMailedToAKnownMemberOnly()
        {
            var visitor = Site.NewVisitor();
            Assert.Equal("Nomemberfound", (string)visitor.Post("api/customerwebservice/GenerateResetToken", new { email = "nobody@example.com" }));

            string email = visitor.Register("Ann", "Lee");
            Assert.Equal("emailsent", (string)visitor.Post("api/customerwebservice/GenerateResetToken", new { email }));
            Assert.Matches("^[0-9a-f-]{36}$", MailedToken(email));
        }

        [Fact]
        public void PasswordResetNeedsTheMailedToken()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Ann", "Lee");
            visitor.Post("api/customerwebservice/GenerateResetToken", new { email });
            string token = MailedToken(email);

            Assert.Equal("guidsdontmatch", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = Guid.NewGuid().ToString(), newPassword = "Other2!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = token, newPassword = "Other2!" }));
            Assert.False(visitor.SignIn(email));
            Assert.True(visitor.SignIn(email, "Other2!"));
        }

        [Fact]
        public void EmptyTokenDoesNotResetAMemberWhoAskedForNone()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Ann", "Lee");
            Assert.Equal("noguidfound", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = "", newPassword = "Taken3!" }));
            Assert.True(visitor.SignIn(email));
        }

        [Fact]
        public void SignedInCustomerChangesThePasswordWithTheCurrentOne()
        {
            var visitor = Site.NewVisitor();
            string email = visitor.Register("Ann", "Lee");
            visitor.SignIn(email);

            Assert.Equal("passwordsdontmatch", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = "wrong", newPassword = "Changed4!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = Site.Password, newPassword = "Changed4!" }));
            visitor.Post("api/securitywebservice/Logout");
            Assert.True(visitor.SignIn(email, "Changed4!"));
        }
    }
}
