// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: registering site members.
using System.Web;
using System.Web.Security;
using Umbraco.Core;
using Umbraco.Web.Models;

namespace Umbraco.Web.Security
{
    public class MembershipHelper
    {
        public MembershipHelper(UmbracoContext umbracoContext)
        {
        }

        public RegisterModel CreateRegistrationModel()
        {
            return new RegisterModel { UsernameIsEmail = true };
        }

        /// <summary>
        /// Creates the member through the site's membership provider (Web.config) and gives it the
        /// model's name; with logMemberIn, signs the member in with forms authentication. Returns null
        /// when status is not Success.
        /// </summary>
        public MembershipUser RegisterMember(RegisterModel model, out MembershipCreateStatus status, bool logMemberIn = true)
        {
            var username = model.UsernameIsEmail || string.IsNullOrEmpty(model.Username) ? model.Email : model.Username;
            var user = Membership.Provider.CreateUser(username, model.Password, model.Email, null, null, true, null, out status);
            if (status != MembershipCreateStatus.Success)
                return null;

            var members = ApplicationContext.Current.Services.MemberService;
            var member = members.GetByUsername(username);
            member.Name = string.IsNullOrWhiteSpace(model.Name) ? username : model.Name;
            members.Save(member);

            if (logMemberIn && HttpContext.Current != null)
                FormsAuthentication.SetAuthCookie(username, false);
            return user;
        }
    }
}
