// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the activity base classes, the native activity with its context, and bookmarks.
using System.Collections.Generic;
using System.Activities.Expressions;

namespace System.Activities
{
    /// <summary>
    /// A unit of work in a workflow. The stand-in's runner (WorkflowRun) asks each activity to take
    /// one step at a time on its frame, so a run can stop at a bookmark and be rebuilt later.
    /// </summary>
    public abstract class Activity
    {
        protected Activity()
        {
        }

        // Set by TextExpression's attached properties: where C# expressions look up type names.
        internal IList<string> ImplementationNamespaces;
        internal IList<AssemblyReference> ImplementationReferences;

        /// <summary>The activities this one schedules (not its expressions).</summary>
        internal virtual IEnumerable<Activity> GetChildren()
        {
            yield break;
        }

        /// <summary>The variables this activity declares for its children.</summary>
        internal virtual IEnumerable<Variable> GetVariables()
        {
            yield break;
        }

        /// <summary>
        /// Takes one step on the activity's own frame: pushes a child, or pops the frame when done.
        /// An activity with nothing to run (such as an empty code-behind class) just completes.
        /// </summary>
        internal virtual void Step(WorkflowRun run, Frame frame)
        {
            run.Pop();
        }

        /// <summary>The argument values a run of this activity starts with.</summary>
        internal virtual Dictionary<string, object> CreateArguments(IDictionary<string, object> inputs)
        {
            if (inputs != null && inputs.Count > 0)
            {
                throw new ArgumentException("The activity " + GetType().FullName + " has no input arguments.", nameof(inputs));
            }
            return new Dictionary<string, object>();
        }

        /// <summary>The values of the out and in/out arguments at the end of a run.</summary>
        internal virtual IDictionary<string, object> GetOutputs(Dictionary<string, object> arguments)
        {
            return new Dictionary<string, object>();
        }
    }

    /// <summary>An activity that produces a value (here: the expressions and the native activity).</summary>
    public abstract class Activity<TResult> : Activity
    {
    }

    /// <summary>
    /// An activity written in code against the runtime: Execute runs once, and the activity
    /// completes when it leaves no bookmark open (or when the last bookmark's callback returns).
    /// </summary>
    public abstract class NativeActivity<TResult> : Activity<TResult>, INativeActivity
    {
        protected abstract void Execute(NativeActivityContext context);

        /// <summary>An activity that creates bookmarks must say so here.</summary>
        protected virtual bool CanInduceIdle
        {
            get { return false; }
        }

        bool INativeActivity.InducesIdle
        {
            get { return CanInduceIdle; }
        }

        internal override void Step(WorkflowRun run, Frame frame)
        {
            Execute(new NativeActivityContext(run, frame));
            if (!run.HasBookmarks(frame))
            {
                run.Pop();
            }
        }
    }

    internal interface INativeActivity
    {
        bool InducesIdle { get; }
    }

    /// <summary>Gives an activity its argument and variable values.</summary>
    public class ActivityContext
    {
        internal readonly WorkflowRun Run;
        internal readonly Frame Frame;

        internal ActivityContext(WorkflowRun run, Frame frame)
        {
            Run = run;
            Frame = frame;
        }

        public T GetValue<T>(InArgument<T> argument)
        {
            if (argument == null)
            {
                return default(T);
            }
            return (T)argument.Get(Run);
        }
    }

    /// <summary>The context a native activity runs in: it can also create bookmarks.</summary>
    public class NativeActivityContext : ActivityContext
    {
        internal NativeActivityContext(WorkflowRun run, Frame frame)
            : base(run, frame)
        {
        }

        public Bookmark CreateBookmark(string name, BookmarkCallback callback)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A bookmark needs a name.", nameof(name));
            }
            var native = Frame.Activity as INativeActivity;
            if (native == null || !native.InducesIdle)
            {
                throw new InvalidOperationException("The activity " + Frame.Activity.GetType().Name +
                    " creates a bookmark but does not override CanInduceIdle to return true.");
            }
            var bookmark = new Bookmark(name);
            Run.AddBookmark(bookmark, Frame, callback);
            return bookmark;
        }
    }

    /// <summary>A named point where a workflow waits for its host to resume it with a value.</summary>
    public class Bookmark
    {
        public Bookmark(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Runs when the host resumes a bookmark; value is what the host passed.</summary>
    public delegate void BookmarkCallback(NativeActivityContext context, Bookmark bookmark, object value);
}
