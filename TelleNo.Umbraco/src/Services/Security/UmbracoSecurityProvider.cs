using System;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using belvoVel.Services.Security;

namespace TelleNo.Umbraco.Services.Security
{
    /// <summary>
    /// Security provider over the Umbraco site members: signing in and out with forms
    /// authentication through the site's membership provider, and reset tokens kept on the member's
    /// "resetguid" property, which UmbracoCustomerProvider reads back.
    /// </summary>
    internal class UmbracoSecurityProvider : SecurityProvider
    {
        /// <summary>
        /// Cookie that keeps an anonymous visitor's id across requests, so that the visitor keeps
        /// one basket until signing in.
        /// </summary>
        const string VisitorCookie = "elvavelVisitor";

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (string.IsNullOrEmpty(name))
                name = "UmbracoSecurityProvider";
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Umbraco Security Provider");
            }
            base.Initialize(name, config);
        }

        public override bool isLoggedIn()
        {
            var user = HttpContext.Current.User;
            return user != null && user.Identity.IsAuthenticated;
        }

        public override bool Login(string username, string password)
        {
            if (!Membership.ValidateUser(username, password))
                return false;

            FormsAuthentication.SetAuthCookie(username, false);
            // The rest of this request runs as the member too (the visitor's basket is merged into
            // the member's current basket).
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(username), new string[0]);
            return true;
        }

        public override bool Logout()
        {
            FormsAuthentication.SignOut();
            return true;
        }

        /// <summary>
        /// A new token for the member, kept on its "resetguid" property; "No member found" when no
        /// member has that user name.
        /// </summary>
        public override string GenerateResetToken(string username)
        {
            var ms = global::Umbraco.Core.ApplicationContext.Current.Services.MemberService;
            var member = ms.GetByUsername(username);
            if (member == null)
                return "No member found";

            string token = Guid.NewGuid().ToString();
            member.SetValue("resetguid", token);
            ms.Save(member);
            return token;
        }

        /// <summary>
        /// Both callers pass the member's e-mail address, which need not be its user name.
        /// </summary>
        public override void UpdateCustomerPassword(string email, string password)
        {
            MembershipUser user = Membership.GetUser(Membership.GetUserNameByEmail(email));
            user.ChangePassword(user.ResetPassword(), password);
        }

        /// <summary>
        /// The signed-in member's user name; otherwise the anonymous visitor's id, made on the
        /// first request and kept in a cookie.
        /// </summary>
        public override string GetCurrentUser()
        {
            var context = HttpContext.Current;
            if (isLoggedIn())
                return context.User.Identity.Name;

            string visitor = context.Items[VisitorCookie] as string;
            if (visitor == null)
            {
                HttpCookie cookie = context.Request.Cookies[VisitorCookie];
                visitor = cookie != null && !string.IsNullOrEmpty(cookie.Value) ? cookie.Value : Guid.NewGuid().ToString();
                context.Response.Cookies.Set(new HttpCookie(VisitorCookie, visitor) { HttpOnly = true, Expires = DateTime.Now.AddDays(30) });
                context.Items[VisitorCookie] = visitor;
            }
            return visitor;
        }

        public override bool ValidateCurrentUserPassword(string password)
        {
            return isLoggedIn() && Membership.ValidateUser(GetCurrentUser(), password);
        }
    }
}
