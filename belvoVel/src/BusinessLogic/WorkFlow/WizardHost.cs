/*
 * Runs one Windows Workflow Foundation instance as a blocking, step-by-step wizard and saves its
 * state to a SQL Server instance store. The constructor wires the Completed, Idle and Aborted
 * callbacks to one AutoResetEvent. StartWizard and RunWorkflow start or resume the instance, then
 * wait on that event until the workflow pauses, ends or aborts. Callers see bookmark names, with
 * "final" standing for a finished workflow or a loaded one that has no bookmark.
 */
using System;
using System.Threading;
using System.Activities.DurableInstancing;
using System.Activities;
using System.Activities.XamlIntegration;

namespace belvoVel.BusinessLogic.WorkFlow
{
    public class WizardHost
    {

        /// <summary>
        /// Auto-reset: each Set releases one WaitOne and then clears, so every run or resume needs
        /// its own callback signal.
        /// </summary>
        AutoResetEvent _instanceUnloaded = new AutoResetEvent(false);
        WorkflowApplication _workflowApplication;
        bool _isCompleted = false;

        public WizardHost(string ConnectionString, Activity ExecutionActivity)
        {
            _workflowApplication = new WorkflowApplication(ExecutionActivity);
            _workflowApplication.InstanceStore = new SqlWorkflowInstanceStore(ConnectionString);
            // Returning Persist makes the runtime save the instance at each persistable idle,
            // which is what lets ResumeWizard load it later by id.
            _workflowApplication.PersistableIdle = (e) =>
            {
                return PersistableIdleAction.Persist;
            };

            _workflowApplication.Completed = delegate(WorkflowApplicationCompletedEventArgs e)
            {
                _isCompleted = true;
                _instanceUnloaded.Set();
            };

            _workflowApplication.Idle = delegate(WorkflowApplicationIdleEventArgs e)
            {
                _instanceUnloaded.Set();
            };

            // An aborted instance (for example when persisting fails) neither idles nor completes.
            _workflowApplication.Aborted = delegate(WorkflowApplicationAbortedEventArgs e)
            {
                _instanceUnloaded.Set();
            };


        }

        public Guid StartWizard()
        {
            _workflowApplication.Run();
            _instanceUnloaded.WaitOne();

            return _workflowApplication.Id;
        }

        public void Unload()
        {
            if (_workflowApplication != null)
            {
                _workflowApplication.Unload();

            }
        }

        public string ResumeWizard(Guid id)
        {
            _workflowApplication.Load(id);

            string bookmark = "final";

            // Habmdling for sigle branch only considered
            var bookmarks = _workflowApplication.GetBookmarks();
            if (bookmarks != null && bookmarks.Count > 0)
            {
                bookmark = bookmarks[0].BookmarkName;

            }
            return bookmark;

        }

        public string RunWorkflow(string Command)
        {

            // Resumes the first pending bookmark with Command as its value; indexing [0] throws
            // when the instance has no bookmarks.
            string bookmark = _workflowApplication.GetBookmarks()[0].BookmarkName;
            _workflowApplication.ResumeBookmark(bookmark, Command);
            _instanceUnloaded.WaitOne();

            if (!_isCompleted)
            {
                bookmark = _workflowApplication.GetBookmarks()[0].BookmarkName;
                return bookmark;
            }
            else
            {
                return "final";
            }

        }

    }
}
