/*
 * Typed collection that SecurityService fills from configuration and indexes by provider name.
 */
using System.Configuration.Provider;

namespace belvoVel.Services.Security
{
    public class SecurityProviderCollection : ProviderCollection
    {
    }
}
