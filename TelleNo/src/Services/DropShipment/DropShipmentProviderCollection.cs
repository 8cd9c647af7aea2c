/*
 * Typed provider collection for drop-shipment providers that adds no behaviour.
 */
using System.Configuration.Provider;

namespace TelleNo.Services.DropShipment
{
    public class DropShipmentProviderCollection : ProviderCollection
    {
        public DropShipmentProviderCollection()
        {
        }
    }

}
