/*
 * Exposes customer account operations over a Web API: sign-up, profile read and update, and two
 * ways to change a password. Each POST action turns its JObject body into a dynamic object, copies
 * the named fields into strings, and passes them to CustomerService or SecurityService. Actions on
 * the signed-in user take the identity from Membership or SecurityService, not from the request
 * body. Password reset needs two calls in order: GenerateResetToken issues a token and emails a
 * link carrying it, then UpdatePassword changes the password only when the posted token equals the
 * customer's stored "resetGuid" attribute. Failures are logged and returned as short status
 * strings.
 */
using belvoVel.Services.Logging;
using belvoVel.Services.Messaging;
using belvoVel.Services.Security;
using TelleNo.Models;
using TelleNo.Services.Customer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Security;

namespace TelleNo.Controllers.api
{
    public class CustomerWebServiceController : ApiController
    {
        [HttpPost]
        public int AddCustomer(JObject json)
        {
            // The body is serialized again and parsed as dynamic so fields can be read by JSON
            // name; assigning each one to a string converts the token to text.
            dynamic f = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            string firstName = f.firstname;
            string lastName = f.lastname;
            string username = f.username;
            string password = f.password;
            string email = f.email;
            string phone = f.telephone;
            // The password stays off the Customer and goes to the service as its own argument;
            // Addresses starts as an empty list.
            Customer customer = new Customer()
            {
                FirstName = firstName,
                LastName = lastName,
                UserName = username,
                Email = email,
                Telephone = phone,
                Addresses = new List<Address>()           
            };


            // The action returns the integer that CustomerService.AddCustomer produces, unchanged.
            return CustomerService.AddCustomer(customer, password);
        }

        [HttpPost]
        public void UpdateCustomer(JObject json)
        {
            dynamic f = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            string firstname = f.firstname;
            string lastName = f.lastname;
            string email = f.email;
            string phone = f.telephone;

            // The user name comes from the authenticated membership user and is never read from
            // the body, so this action writes only the caller's own record.
            MembershipUser user = Membership.GetUser();

            Customer customer = new Customer()
            {
                FirstName = firstname,
                LastName = lastName,
                UserName = user.UserName,
                Email = email,
                Telephone = phone,
                // The update writes every field; the form has no mobile, so the stored one is kept.
                Mobile = CustomerService.GetCustomerByUserName(user.UserName).Mobile,
            };
            CustomerService.UpdateCustomer(customer);
        }

        [HttpGet]
        public Customer Get()
        {
           
            // Returns the stored customer for the signed-in user's name.
            MembershipUser user = Membership.GetUser();
            return CustomerService.GetCustomerByUserName(user.UserName);
        }

        [HttpPost]
        public string GenerateResetToken(JObject json)
        {
            dynamic f = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            string email = f.email;

            string resetToken = SecurityService.GenerateResetToken(email);

            // SecurityService signals an unknown email with this exact text, so it is checked
            // before the value is used as a token.
            if (resetToken == "No member found")
            {
                LoggingService.Log("Unable to find Customer", DateTime.Now, "Customer not found" + email, "CustomerWebServiceController");

                return "Nomemberfound";
            }
            else
            {

                // The email is passed as the user name, so lookup relies on the two being the same
                // value.
                Customer customer = CustomerService.GetCustomerByUserName(email);
                Dictionary<string, string> props=new Dictionary<string,string>();
                props.Add("firstname",customer.FirstName);
                props.Add("lastname",customer.LastName);
                var request = HttpContext.Current.Request;
                string absoluteUriString = request.Url.GetLeftPart(UriPartial.Authority);
                String verifyUrl = absoluteUriString + "/forgottenpassword" + "?email="+HttpUtility.UrlEncode(email) +"&"+"resetguid=" + HttpUtility.UrlEncode(resetToken);
                props.Add("resetlink",verifyUrl);

                // Success is detected only by the exact return text "Mail sent"; any other result
                // is logged and reported as "emailerror".
                if (MessagingService.sendMessage(email, "ResetPassword", props) == "Mail sent")
                {
                    return "emailsent";
                    
                }
                else
                {
                    LoggingService.Log("Unable to email Customer", DateTime.Now, "Email not sent" + email, "CustomerWebServiceController");
                    return "emailerror";
                }

            }
        }

        [HttpPost]
        public string UpdatePassword(JObject json)
        {
            dynamic f = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            string email = f.email;
            string resetGuid = f.resetGuid;
            string newPassword = f.newPassword;

            Customer customer = CustomerService.GetCustomerByUserName(email);

            object customerResetToken = null;

            // The null check short-circuits, so a missing customer and a customer without a
            // "resetGuid" attribute both take the "noguidfound" branch.
            bool hasResetToken = customer != null && customer.Attributes.TryGetValue("resetGuid", out customerResetToken);

            if (hasResetToken)
            {

                // The stored attribute is turned into its string form and compared to the posted
                // value with ordinal, case-sensitive equality.
                if(customerResetToken.ToString()==resetGuid)
                {
                    SecurityService.UpdateCustomerPassword(email, newPassword);
                    return "passwordupdated";
                    
                }
                else{
                     LoggingService.Log("Unable to update Customer", DateTime.Now, "ResetGUID passed in does not match Customer resetGUID" + resetGuid, "CustomerWebServiceController");
                     return "guidsdontmatch";
                
                }
            
            }
            else
            {

                LoggingService.Log("Unable to update Customer", DateTime.Now, "Customer does not have a resetGUID" + resetGuid, "CustomerWebServiceController");
                return "noguidfound";
            }
        }

        [HttpPost]
        public string UpdateCurrentCustomersPassword(JObject json)
        {
            dynamic f = JsonConvert.DeserializeObject<dynamic>(json.ToString());
            string currentPassword = f.currentPassword;
            string newPassword = f.newPassword;

            // The customer is found from the current user name so its Email can be used both for
            // the update and in the log messages.
            string currentUsername = SecurityService.GetCurrentUser();
            Customer customer = CustomerService.GetCustomerByUserName(currentUsername);

            // The current password must check out before the new one is written; otherwise nothing
            // changes and "passwordsdontmatch" is returned.
            if(SecurityService.ValidateCurrentUserPassword(currentPassword)){
                SecurityService.UpdateCustomerPassword(customer.Email, newPassword);
                LoggingService.Log("Customer Updated Password", DateTime.Now, "Customer Email : " + customer.Email, "CustomerWebServiceController");
                return "passwordupdated";
            }
            else
            {
                LoggingService.Log("Unable to update Customer", DateTime.Now, "Customer entered wrong password. Customer Email : " + customer.Email, "CustomerWebServiceController");
                 return "passwordsdontmatch";
            }
        }
    }
}
