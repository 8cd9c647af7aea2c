/*
 * Exposes login and logout as Web API POST actions that hand off to SecurityService. A successful
 * login also moves the orders held under the previous identity onto the newly logged-in user
 * through OrderService.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using belvoVel.Services.Security;
using System.Web.Http;
using TelleNo.Services.Orders;

namespace TelleNo.Controllers.api
{
    public class SecurityWebServiceController : ApiController
    {
        [HttpPost]
        public bool Login(JObject json)
        {
            // This value is read before Login is called, so it holds the identity in effect before
            // this login attempt.
            string currentUser = SecurityService.GetCurrentUser();
            dynamic user = JsonConvert.DeserializeObject(json.ToString());
            string loginUsername = user.loginUsername;
            string loginPassword = user.loginPassword;
            if (SecurityService.Login(loginUsername, loginPassword))
            {
                OrderService.MergeOrders(currentUser, loginUsername);
                return true;
            }
            else
            {
                return false;
            }
        }
        [HttpPost()]
        public bool Logout()
        {
            if (SecurityService.Logout())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
