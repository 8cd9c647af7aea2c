/*
 * Static front that forwards workflow calls to the default workflow provider from the services
 * configuration. LoadProviders has no outer null check. Every Provider() call therefore takes the
 * lock, re-reads the configuration file and creates a new collection of provider instances.
 * Provider instances do not carry state from one call to the next. GetWorkflowPosition is the
 * public name for the provider's ReloadWorkflow.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Activities;
using belvoVel.BusinessLogic.WorkFlow;

namespace belvoVel.Services.WorkFlows
{
    public class WorkFlowService
    {
        static WorkFlowProvider _provider = null;
        static WorkFlowProviderCollection _providers = null;
        static object _lock = new object();

        static WorkFlowServiceSection sec;

        internal static WorkFlowProvider Provider() 
        {
            LoadProviders();
            return _provider;
        }

        internal static WorkFlowProvider Provider(string providerName)
        {
            LoadProviders();
            // An unknown name returns null rather than throwing.
            return (WorkFlowProvider)_providers[providerName];
        }

        internal static WorkFlowProviderCollection Providers()
        {
            LoadProviders(); 
            return _providers;
        }

        /// <summary>
        /// Instantiate the WorkFlowProvider derived class based on the config
        /// </summary>
        private static void LoadProviders()
        {


            // The lock is held for the whole rebuild, so concurrent callers wait for the
            // configuration reads one at a time.
            lock (_lock) // don't want multiple threads to reload the provider at the same time
            {

                belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();

                _providers = new WorkFlowProviderCollection();
                ProvidersHelper.InstantiateProviders(sec.WorkFlowProviders, _providers, typeof(WorkFlowProvider));
                _provider = (WorkFlowProvider)_providers[sec.DefaultWorkFlowProvider];

                // The default name must match a configured provider; otherwise this throws
                // rather than Provider() returning null.
                if (_provider == null)
                    throw new InvalidOperationException(Messages.WorkFlowProviderInstantiationError);
            }

        }

        /// <summary>
        /// Each forwarding call triggers a full reload through Provider() before it delegates.
        /// </summary>
        public static object Execute(string workFlow)
        {
            return Provider().Execute(workFlow);
        }

        public static object Execute(string workFlow, ProviderArguments arguments)
        {
            return Provider().Execute(workFlow, arguments);
        }

        public static Guid BeginExecute(string workFlow)
        {
            return Provider().BeginExecute(workFlow);
        }

        public static object GetWorkflowPosition(string workFlow, Guid workflowInstanceID)
        {
            return Provider().ReloadWorkflow(workFlow, workflowInstanceID);
        }

        public static object ContinueWorkflow(string workFlow, Guid workflowInstanceID, object Input)
        {
           return Provider().ContinueWorkflow(workFlow, workflowInstanceID, Input);
        }







    }
}
