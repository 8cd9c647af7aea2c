/*
 * Runs Windows Workflow Foundation activities loaded from XAML files under a configured root
 * folder. Execute runs a workflow to completion on the calling thread, with or without input
 * arguments. BeginExecute, ReloadWorkflow and ContinueWorkflow instead hand the activity to a
 * WizardHost built with a connection string, and they work with workflow instances identified by a
 * Guid. Every call reloads and compiles the XAML and builds a new host, which it unloads before
 * returning. Settings come from this provider's own configuration entry, found by its Name.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Linq;
using System.Web;
using System.Activities;
using System.Activities.XamlIntegration;
using System.IO;

using belvoVel.BusinessLogic.WorkFlow;

namespace belvoVel.Services.WorkFlows
{
    internal class WF4WorkFlowProvider : WorkFlowProvider
    {
        string _workFlowFileRoot = null;
        string _maintainState= null;
        bool _active = false;

        public override bool IsActive { get => _active; set => _active = value; }

        /// <summary>
        /// Reads connectionStringName from this provider's settings and resolves it against the
        /// file's connection strings. Both lookups re-read the configuration file on every call.
        /// </summary>
        private string connectionString()
        {
            belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();
            var connectionStrings = ProviderUtils.GetConnectionStrings();
            string connectionStringName = sec.WorkFlowProviders[this.Name].Parameters["connectionStringName"];
            return connectionStrings[ connectionStringName ].ConnectionString;
        }

        public string WorkFlowFileRoot
        {
            get
            {
                // The value is cached after the first non-empty read, so an empty setting is
                // looked up again on every access.
                if (string.IsNullOrEmpty(this._workFlowFileRoot))
                {
                    belvoVel.Config.ServicesSection sec = ProviderUtils.GetServiceSection();
                    this._workFlowFileRoot = sec.WorkFlowProviders[this.Name].Parameters["workFlowFileRoot"];
                }

                return this._workFlowFileRoot;
            }
        }

        public override object Execute(string workFlow) 
        {
            Activity activity = GetWorkFlowActivity(workFlow);
            // WorkflowInvoker runs synchronously and returns the workflow's output arguments as a
            // dictionary.
            return WorkflowInvoker.Invoke(activity);
        }

        public override object Execute(string workFlow, ProviderArguments arguments)
        {
            Activity activity = GetWorkFlowActivity(workFlow);

            // Each key becomes a workflow argument name and each value its input.
            Dictionary<string, object> args = arguments.ToDictionary(p => p.Key, p => p.Value);
                           
            return WorkflowInvoker.Invoke(activity, args);
        }

        public override Guid BeginExecute(string workFlow)
        {
            Activity activity = GetWorkFlowActivity(workFlow);
            WizardHost host = new WizardHost(connectionString(), activity);
            Guid returnValue = host.StartWizard();
            host.Unload();

            return returnValue;            
        }

        public override object ReloadWorkflow(string workFlow, Guid workflowInstanceID)
        {
            Activity activity = GetWorkFlowActivity(workFlow);
            WizardHost host = new WizardHost(connectionString(), activity);
            object returnValue = host.ResumeWizard(workflowInstanceID);
            host.Unload();

            return returnValue;
        }

        public override object ContinueWorkflow(string workFlow, Guid workflowInstanceID, object Input)
        {
            Activity activity = GetWorkFlowActivity(workFlow);
            WizardHost host = new WizardHost(connectionString(), activity);
            host.ResumeWizard(workflowInstanceID);
            // The instance is resumed before it runs with the input. The string cast throws for
            // any Input that is neither a string nor null.
            object returnValue = host.RunWorkflow((string)Input);
            host.Unload();

            return returnValue;
        }

        private Activity GetWorkFlowActivity(string workFlow)
        {
            // Compiles the expressions in the XAML at load time.
            ActivityXamlServicesSettings settings = new ActivityXamlServicesSettings()
            {
                CompileExpressions = true
            };

            // Root and name are joined without a separator, so the root must end with a slash:
            // "~/wf/" and "Order" give "~/wf/Order.xaml".
            var filePath = HttpContext.Current.Server.MapPath(WorkFlowFileRoot + workFlow + ".xaml");

            string line = "";
            var sb = new System.Text.StringBuilder();
            using (var sr = new System.IO.StreamReader(filePath))
            {
                // ReadLine drops line breaks, so the lines are joined directly into one string.
                while (line != null)
                {
                    line = sr.ReadLine();
                    if(line != null)
                    {
                        sb.Append(line);
                    }
                }
            }
           
            return ActivityXamlServices.Load(new StringReader(sb.ToString()), settings);

        }
    }
}
