using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web;

namespace belvoVel.Services.Security
{
    /// <summary>
    /// Security Provider is an abstract class of all the providers that are defined
    /// to support different sources.
    /// </summary>
    public abstract class SecurityProvider : ProviderBase
    {
        /// <summary>
        /// Sign-in, sign-out, reset-token and password operations, each implemented against one
        /// user store.
        /// </summary>
        public abstract bool isLoggedIn();
        
        public abstract bool Login(string username, string password);
        
        public abstract bool Logout();

        public abstract string GenerateResetToken(string username);

        public abstract void UpdateCustomerPassword(string username, string password);
        
        public abstract string GetCurrentUser();
        
        public abstract bool ValidateCurrentUserPassword(string password);
        
    }
}
