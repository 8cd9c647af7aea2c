/*
 * Abstract contract for drop-shipment backends: catalogue synchronisation with overwrite and
 * delete flags, and order submission.
 */
using System.Configuration.Provider;
using TelleNo.Models;

namespace TelleNo.Services.DropShipment
{
    public abstract class DropShipmentProvider : ProviderBase
    {
        public abstract void SynchCatalogue(bool overwriteExisting, bool deleteNonExistent);

        public abstract void SubmitOrder(TelleNo.Models.Order order);
    }
}
