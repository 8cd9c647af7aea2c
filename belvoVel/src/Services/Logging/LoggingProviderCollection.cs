/*
 * Collection type for logging providers that adds nothing to the base ProviderCollection.
 */
using System.Configuration.Provider;

namespace belvoVel.Services.Logging
{
    public class LoggingProviderCollection : ProviderCollection
    {

    }
}
