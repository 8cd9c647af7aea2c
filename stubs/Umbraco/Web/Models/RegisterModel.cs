// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the member registration form MembershipHelper takes.
namespace Umbraco.Web.Models
{
    public class RegisterModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        /// <summary>When true (the default), the e-mail address is the user name.</summary>
        public bool UsernameIsEmail { get; set; }
    }
}
