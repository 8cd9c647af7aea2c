// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the two hosts. WorkflowInvoker runs a workflow to its end in one call; WorkflowApplication
// runs one that waits at bookmarks, persisting its position in an instance store between calls.
// Both run synchronously on the caller's thread: Idle, PersistableIdle and Completed are raised before
// Run or ResumeBookmark returns, and an exception from an activity is thrown to the caller.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Activities.Hosting;
using System.Runtime.DurableInstancing;

namespace System.Activities
{
    public static class WorkflowInvoker
    {
        public static IDictionary<string, object> Invoke(Activity workflow)
        {
            return Invoke(workflow, null);
        }

        /// <summary>Runs the workflow with the inputs; returns the out and in/out arguments' values.</summary>
        public static IDictionary<string, object> Invoke(Activity workflow, IDictionary<string, object> inputs)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException(nameof(workflow));
            }
            var run = new WorkflowRun(workflow, inputs);
            run.Run();
            if (!run.IsCompleted)
            {
                throw new InvalidOperationException("WorkflowInvoker cannot run a workflow that waits at a bookmark ('" +
                    run.Bookmarks.First().Name + "'); use WorkflowApplication.");
            }
            return workflow.GetOutputs(run.Arguments);
        }
    }

    public enum PersistableIdleAction
    {
        None,
        Unload,
        Persist,
    }

    public enum BookmarkResumptionResult
    {
        Success,
        NotFound,
        NotReady,
    }

    public class WorkflowApplicationIdleEventArgs : EventArgs
    {
        internal WorkflowApplicationIdleEventArgs(Guid instanceId, ReadOnlyCollection<BookmarkInfo> bookmarks)
        {
            InstanceId = instanceId;
            Bookmarks = bookmarks;
        }

        public Guid InstanceId { get; private set; }

        public ReadOnlyCollection<BookmarkInfo> Bookmarks { get; private set; }
    }

    public class WorkflowApplicationCompletedEventArgs : EventArgs
    {
        internal WorkflowApplicationCompletedEventArgs(Guid instanceId, IDictionary<string, object> outputs)
        {
            InstanceId = instanceId;
            Outputs = outputs;
        }

        public Guid InstanceId { get; private set; }

        public IDictionary<string, object> Outputs { get; private set; }
    }

    public class WorkflowApplicationAbortedEventArgs : EventArgs
    {
    }

    public sealed class WorkflowApplication
    {
        readonly Activity _workflow;
        WorkflowRun _run;

        public WorkflowApplication(Activity workflowDefinition)
        {
            if (workflowDefinition == null)
            {
                throw new ArgumentNullException(nameof(workflowDefinition));
            }
            _workflow = workflowDefinition;
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public InstanceStore InstanceStore { get; set; }

        public Func<WorkflowApplicationIdleEventArgs, PersistableIdleAction> PersistableIdle { get; set; }

        public Action<WorkflowApplicationCompletedEventArgs> Completed { get; set; }

        public Action<WorkflowApplicationIdleEventArgs> Idle { get; set; }

        /// <summary>Not raised here: the store keeps instances in memory, and an activity's exception is thrown to the caller.</summary>
        public Action<WorkflowApplicationAbortedEventArgs> Aborted { get; set; }

        WorkflowRun CurrentRun
        {
            get
            {
                if (_run == null)
                {
                    _run = new WorkflowRun(_workflow, null);
                }
                return _run;
            }
        }

        /// <summary>Runs until the workflow waits at a bookmark (Idle) or completes (Completed).</summary>
        public void Run()
        {
            CurrentRun.Run();
            RaiseEvents();
        }

        /// <summary>Takes up the persisted instance with this id where it stopped; this application gets its id.</summary>
        public void Load(Guid instanceId)
        {
            if (InstanceStore == null)
            {
                throw new InvalidOperationException("Load needs an InstanceStore.");
            }
            if (_run != null)
            {
                throw new InvalidOperationException("This WorkflowApplication has already run; Load a new one.");
            }
            _run = WorkflowRun.Restore(_workflow, InstanceStore.Load(instanceId));
            Id = instanceId;
        }

        /// <summary>The open bookmarks (none when the workflow has completed).</summary>
        public ReadOnlyCollection<BookmarkInfo> GetBookmarks()
        {
            return CurrentRun.Bookmarks.Select(b => new BookmarkInfo(b.Name)).ToList().AsReadOnly();
        }

        /// <summary>Hands the value to the bookmark and runs on until idle or completed.</summary>
        public BookmarkResumptionResult ResumeBookmark(string bookmarkName, object value)
        {
            BookmarkResumptionResult result = CurrentRun.Resume(bookmarkName, value);
            if (result == BookmarkResumptionResult.Success)
            {
                RaiseEvents();
            }
            return result;
        }

        /// <summary>Persists the instance (when there is a store) and lets it go.</summary>
        public void Unload()
        {
            if (InstanceStore != null && _run != null)
            {
                InstanceStore.Save(Id, _run.Save());
            }
            _run = null;
        }

        void RaiseEvents()
        {
            if (_run.IsCompleted)
            {
                // A completed instance stays in the store with no bookmarks, so a later Load finds it
                // finished rather than missing.
                if (InstanceStore != null)
                {
                    InstanceStore.Save(Id, _run.Save());
                }
                if (Completed != null)
                {
                    Completed(new WorkflowApplicationCompletedEventArgs(Id, _workflow.GetOutputs(_run.Arguments)));
                }
                return;
            }
            var e = new WorkflowApplicationIdleEventArgs(Id, GetBookmarks());
            if (Idle != null)
            {
                Idle(e);
            }
            if (InstanceStore != null && PersistableIdle != null)
            {
                PersistableIdleAction action = PersistableIdle(e);
                if (action != PersistableIdleAction.None)
                {
                    InstanceStore.Save(Id, _run.Save());
                }
                if (action == PersistableIdleAction.Unload)
                {
                    _run = null;
                }
            }
        }
    }
}

namespace System.Activities.Hosting
{
    public sealed class BookmarkInfo
    {
        internal BookmarkInfo(string bookmarkName)
        {
            BookmarkName = bookmarkName;
        }

        public string BookmarkName { get; private set; }
    }
}
