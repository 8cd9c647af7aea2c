namespace TelleNo.Services.Fulfillment
{
    /// <summary>
    /// Represents a collection of FulfillmentProvider objects.
    /// </summary>
    public class FulfillmentProviderCollection : System.Configuration.Provider.ProviderCollection
    {
    }
}
