/*
 * Typed collection that MessagingService fills from configuration and indexes by provider name.
 */
using System.Configuration.Provider;

namespace belvoVel.Services.Messaging
{
    public class MessagingProviderCollection : ProviderCollection
    {
    }
}
