/*
 * A ProviderCollection subclass with only an empty constructor, adding no behaviour of its own.
 */
using System.Web;
using System.Configuration.Provider;
using TelleNo.Models;

namespace TelleNo.Services.Orders
{
    public class OrderProviderCollection : ProviderCollection
    {
        public OrderProviderCollection()
        {
        }
    }
}
