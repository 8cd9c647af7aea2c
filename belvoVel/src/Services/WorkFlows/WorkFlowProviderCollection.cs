/*
 * Typed collection that WorkFlowService fills from configuration and indexes by provider name.
 */
using System.Configuration.Provider;

namespace belvoVel.Services.WorkFlows
{
    public class WorkFlowProviderCollection : ProviderCollection
    {
    }
}
