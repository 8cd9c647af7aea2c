/*
 * Declares five fulfillment choices, ending with None for no fulfillment.
 */
namespace TelleNo.Models
{
    public enum FulfillmentType
    {
        Ground, Air, Freight, Download, None
    }
}
