using System;
using System.Configuration.Provider;

namespace belvoVel.Services.WorkFlows
{
    /// <summary>
    /// WorkFlow Provider is an abstract class of all the providers that are defined
    /// to run workflows. All the workflow providers should inherit from this class
    /// </summary>
    public abstract class WorkFlowProvider : ProviderBase
    {
        /// <summary>
        /// Execute runs a workflow to completion. BeginExecute returns an instance id that
        /// ReloadWorkflow and ContinueWorkflow take to resume that instance.
        /// </summary>
        public abstract object Execute(string workFlow);
        public abstract object Execute(string workFlow, ProviderArguments arguments);

        public abstract Guid BeginExecute(string workFlow);
        public abstract object ReloadWorkflow(string workFlow, Guid workflowInstanceID);
        public abstract object ContinueWorkflow(string workFlow, Guid workflowInstanceID, object Input);

        public abstract bool IsActive { get; set; }
    }
}
