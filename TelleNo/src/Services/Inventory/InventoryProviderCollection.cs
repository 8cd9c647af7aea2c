/*
 * A typed provider collection that InventoryService creates and fills with the inventory providers
 * it loads from configuration.
 */
using System.Web;
using System.Configuration.Provider;

namespace TelleNo.Services.Inventory
{
    public class InventoryProviderCollection : ProviderCollection
    {
        public InventoryProviderCollection()
        {
        }
    }
}
