/*
 * Typed collection that CustomerService fills with the configured customer providers.
 */
using System.Configuration.Provider;

namespace TelleNo.Services.Customer
{
    public class CustomerProviderCollection : ProviderCollection
    {
        public CustomerProviderCollection()
        {
        }
    }
}
