using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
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
        const string Password = "Secret1!";

        /// <summary>Registers a new member and answers its user name (its e-mail address).</summary>
        static string Register(Visitor visitor)
        {
            string email = "c" + Guid.NewGuid().ToString("N") + "@example.com";
            visitor.Post("api/customerwebservice/AddCustomer", new { firstname = "Ann", lastname = "Lee", username = email, password = Password, email, telephone = "0123" });
            return email;
        }

        static bool Login(Visitor visitor, string username, string password)
        {
            return (bool)visitor.Post("api/securitywebservice/Login", new { loginUsername = username, loginPassword = password });
        }

        static JToken Basket(Visitor visitor)
        {
            return visitor.Get("api/orderwebservice/GetCurrentCustomerOrder");
        }

        static void AddLine(Visitor visitor, string sku, int quantity)
        {
            visitor.Post("api/orderwebservice/AddOrderLine", new { jsonArguments = new { sku, quantity, attributes = new { }, executeWorkflow = "basket" } });
        }

        /// <summary>The reset token in the last mail to this address (quoted-printable undone).</summary>
        static string MailedToken(string email)
        {
            string folder = Path.Combine(Site.Root, "site", "App_Data", "run", "mail");
            for (int i = 0; i < 50; i++)
            {
                var mail = Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText)
                    .LastOrDefault(text => text.Contains("X-Envelope-To: <" + email + ">"));
                if (mail != null)
                    return Regex.Match(Regex.Replace(mail, "=\r?\n", "").Replace("=3D", "="), "resetguid=([0-9a-f-]{36})").Groups[1].Value;
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void RegisteredCustomerReadsAndUpdatesTheProfileWhileSignedIn()
        {
            var visitor = Site.NewVisitor();
            string email = Register(visitor);
            Assert.True(Login(visitor, email, Password));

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
            string email = Register(Site.NewVisitor());
            var visitor = Site.NewVisitor();
            AddLine(visitor, "MUG01", 2);

            Assert.False(Login(visitor, email, "wrong"));
            Assert.True(Login(visitor, email, Password));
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
            string email = Register(member);
            Login(member, email, Password);
            AddLine(member, "MUG01", 1);

            var visitor = Site.NewVisitor();
            AddLine(visitor, "MUG01", 1);
            AddLine(visitor, "CAP01", 1);
            Assert.True(Login(visitor, email, Password));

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

            string email = Register(visitor);
            Assert.Equal("emailsent", (string)visitor.Post("api/customerwebservice/GenerateResetToken", new { email }));
            Assert.Matches("^[0-9a-f-]{36}$", MailedToken(email));
        }

        [Fact]
        public void PasswordResetNeedsTheMailedToken()
        {
            var visitor = Site.NewVisitor();
            string email = Register(visitor);
            visitor.Post("api/customerwebservice/GenerateResetToken", new { email });
            string token = MailedToken(email);

            Assert.Equal("guidsdontmatch", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = Guid.NewGuid().ToString(), newPassword = "Other2!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = token, newPassword = "Other2!" }));
            Assert.False(Login(visitor, email, Password));
            Assert.True(Login(visitor, email, "Other2!"));
        }

        [Fact]
        public void EmptyTokenDoesNotResetAMemberWhoAskedForNone()
        {
            var visitor = Site.NewVisitor();
            string email = Register(visitor);
            Assert.Equal("noguidfound", (string)visitor.Post("api/customerwebservice/UpdatePassword", new { email, resetGuid = "", newPassword = "Taken3!" }));
            Assert.True(Login(visitor, email, Password));
        }

        [Fact]
        public void SignedInCustomerChangesThePasswordWithTheCurrentOne()
        {
            var visitor = Site.NewVisitor();
            string email = Register(visitor);
            Login(visitor, email, Password);

            Assert.Equal("passwordsdontmatch", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = "wrong", newPassword = "Changed4!" }));
            Assert.Equal("passwordupdated", (string)visitor.Post("api/customerwebservice/UpdateCurrentCustomersPassword", new { currentPassword = Password, newPassword = "Changed4!" }));
            visitor.Post("api/securitywebservice/Logout");
            Assert.True(Login(visitor, email, "Changed4!"));
        }
    }
}
