// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the instance store. SqlWorkflowInstanceStore does not use SQL Server: it keeps each
// persisted instance's position in a static in-process dictionary keyed by instance id, for the life
// of the process (the site's ASP.NET application domain), so a later request that loads the id
// resumes where the instance stopped. The connection string is accepted and not used.
using System.Collections.Concurrent;
using System.Runtime.DurableInstancing;
using System.Activities;

namespace System.Runtime.DurableInstancing
{
    public abstract class InstanceStore
    {
        internal InstanceStore()
        {
        }

        internal abstract void Save(Guid instanceId, Snapshot snapshot);

        internal abstract Snapshot Load(Guid instanceId);
    }
}

namespace System.Activities.DurableInstancing
{
    public sealed class SqlWorkflowInstanceStore : InstanceStore
    {
        static readonly ConcurrentDictionary<Guid, Snapshot> Instances = new ConcurrentDictionary<Guid, Snapshot>();

        public SqlWorkflowInstanceStore(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        internal override void Save(Guid instanceId, Snapshot snapshot)
        {
            Instances[instanceId] = snapshot;
        }

        internal override Snapshot Load(Guid instanceId)
        {
            Snapshot snapshot;
            if (!Instances.TryGetValue(instanceId, out snapshot))
            {
                throw new InvalidOperationException("No persisted workflow instance has the id " + instanceId + ".");
            }
            return snapshot;
        }
    }
}
