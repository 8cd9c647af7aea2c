/*
 * Holds the address providers loaded from configuration, keyed by provider name.
 */
using System.Configuration.Provider;

namespace TelleNo.Services.Address
{
    public class AddressProviderCollection : ProviderCollection
    {
    }
}
