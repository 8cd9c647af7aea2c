// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the runner. It keeps one branch of running activities as a stack of frames, runs
// synchronously until the stack is empty (completed) or a bookmark is open (idle), and can save its
// position as a snapshot that a freshly loaded copy of the same workflow is rebuilt from.
using System.Collections.Generic;
using System.Linq;

namespace System.Activities
{
    /// <summary>One running activity: where it is (its own meaning) and the variables it declares.</summary>
    internal sealed class Frame
    {
        public Activity Activity;
        public int Position;
        public bool Busy;
        public Dictionary<string, object> Variables = new Dictionary<string, object>();
    }

    internal sealed class PendingBookmark
    {
        public Bookmark Bookmark;
        public Frame Owner;
        public BookmarkCallback Callback;
    }

    internal sealed class WorkflowRun
    {
        readonly List<Activity> _activities = new List<Activity>();
        readonly List<Frame> _frames = new List<Frame>();
        readonly List<PendingBookmark> _bookmarks = new List<PendingBookmark>();
        bool _started;

        public WorkflowRun(Activity root, IDictionary<string, object> inputs)
        {
            Root = root;
            Number(root);
            Arguments = root.CreateArguments(inputs);
        }

        public Activity Root { get; private set; }

        public Dictionary<string, object> Arguments { get; private set; }

        public bool IsCompleted { get; private set; }

        public IEnumerable<Bookmark> Bookmarks
        {
            get { return _bookmarks.Select(b => b.Bookmark); }
        }

        /// <summary>Lists the tree's activities in a fixed order, so a frame can name its activity by number.</summary>
        void Number(Activity activity)
        {
            if (activity == null || _activities.Contains(activity))
            {
                return;
            }
            _activities.Add(activity);
            foreach (Activity child in activity.GetChildren())
            {
                Number(child);
            }
        }

        /// <summary>Runs until the workflow completes or waits at a bookmark.</summary>
        public void Run()
        {
            if (!_started)
            {
                _started = true;
                Push(Root);
            }
            while (!IsCompleted && _bookmarks.Count == 0)
            {
                if (_frames.Count == 0)
                {
                    IsCompleted = true;
                    break;
                }
                Frame top = _frames[_frames.Count - 1];
                top.Activity.Step(this, top);
            }
        }

        /// <summary>Hands the value to the bookmark's callback, then runs on.</summary>
        public BookmarkResumptionResult Resume(string name, object value)
        {
            PendingBookmark pending = _bookmarks.FirstOrDefault(b => b.Bookmark.Name == name);
            if (pending == null)
            {
                return BookmarkResumptionResult.NotFound;
            }
            _bookmarks.Remove(pending);
            if (pending.Callback != null)
            {
                pending.Callback(new NativeActivityContext(this, pending.Owner), pending.Bookmark, value);
            }
            // A native activity is done once it has no bookmark left open.
            if (!HasBookmarks(pending.Owner))
            {
                _frames.Remove(pending.Owner);
            }
            Run();
            return BookmarkResumptionResult.Success;
        }

        public void Push(Activity activity)
        {
            var frame = new Frame { Activity = activity };
            foreach (Variable variable in activity.GetVariables())
            {
                frame.Variables[variable.Name] = variable.CreateValue(this);
            }
            _frames.Add(frame);
        }

        public void Pop()
        {
            _frames.RemoveAt(_frames.Count - 1);
        }

        public void AddBookmark(Bookmark bookmark, Frame owner, BookmarkCallback callback)
        {
            if (_bookmarks.Any(b => b.Bookmark.Name == bookmark.Name))
            {
                throw new InvalidOperationException("A bookmark named '" + bookmark.Name + "' is already open.");
            }
            _bookmarks.Add(new PendingBookmark { Bookmark = bookmark, Owner = owner, Callback = callback });
        }

        public bool HasBookmarks(Frame owner)
        {
            return _bookmarks.Any(b => b.Owner == owner);
        }

        /// <summary>Finds a variable (innermost frame first) or else a workflow argument.</summary>
        public bool TryGetValue(string name, out object value)
        {
            for (int i = _frames.Count - 1; i >= 0; i--)
            {
                if (_frames[i].Variables.TryGetValue(name, out value))
                {
                    return true;
                }
            }
            return Arguments.TryGetValue(name, out value);
        }

        public bool TrySetValue(string name, object value)
        {
            for (int i = _frames.Count - 1; i >= 0; i--)
            {
                if (_frames[i].Variables.ContainsKey(name))
                {
                    _frames[i].Variables[name] = value;
                    return true;
                }
            }
            if (Arguments.ContainsKey(name))
            {
                Arguments[name] = value;
                return true;
            }
            return false;
        }

        /// <summary>Saves the position: frames by activity number, variable and argument values, bookmarks.</summary>
        public Snapshot Save()
        {
            var snapshot = new Snapshot
            {
                Started = _started,
                Completed = IsCompleted,
                ActivityTypes = _activities.Select(a => a.GetType()).ToList(),
                Arguments = new Dictionary<string, object>(Arguments),
            };
            foreach (Frame frame in _frames)
            {
                snapshot.Frames.Add(new Snapshot.FrameState
                {
                    Activity = _activities.IndexOf(frame.Activity),
                    Position = frame.Position,
                    Busy = frame.Busy,
                    Variables = new Dictionary<string, object>(frame.Variables),
                });
            }
            foreach (PendingBookmark pending in _bookmarks)
            {
                var state = new Snapshot.BookmarkState
                {
                    Name = pending.Bookmark.Name,
                    Owner = _frames.IndexOf(pending.Owner),
                    Callback = pending.Callback,
                    CallbackTarget = -1,
                };
                // A callback on an activity of this tree is saved by the activity's number, to be
                // bound again to the same activity of the reloaded tree.
                if (pending.Callback != null && pending.Callback.Target is Activity)
                {
                    state.CallbackTarget = _activities.IndexOf((Activity)pending.Callback.Target);
                }
                snapshot.Bookmarks.Add(state);
            }
            return snapshot;
        }

        /// <summary>Rebuilds a saved position on a freshly loaded copy of the same workflow.</summary>
        public static WorkflowRun Restore(Activity root, Snapshot snapshot)
        {
            var run = new WorkflowRun(root, null);
            if (!run._activities.Select(a => a.GetType()).SequenceEqual(snapshot.ActivityTypes))
            {
                throw new InvalidOperationException("The persisted workflow instance does not match this workflow definition.");
            }
            run._started = snapshot.Started;
            run.IsCompleted = snapshot.Completed;
            run.Arguments = new Dictionary<string, object>(snapshot.Arguments);
            foreach (Snapshot.FrameState state in snapshot.Frames)
            {
                run._frames.Add(new Frame
                {
                    Activity = run._activities[state.Activity],
                    Position = state.Position,
                    Busy = state.Busy,
                    Variables = new Dictionary<string, object>(state.Variables),
                });
            }
            foreach (Snapshot.BookmarkState state in snapshot.Bookmarks)
            {
                BookmarkCallback callback = state.Callback;
                if (callback != null && state.CallbackTarget >= 0)
                {
                    callback = (BookmarkCallback)Delegate.CreateDelegate(typeof(BookmarkCallback), run._activities[state.CallbackTarget], callback.Method);
                }
                run._bookmarks.Add(new PendingBookmark
                {
                    Bookmark = new Bookmark(state.Name),
                    Owner = run._frames[state.Owner],
                    Callback = callback,
                });
            }
            return run;
        }
    }

    /// <summary>A saved position of a run; kept in memory by the instance store.</summary>
    internal sealed class Snapshot
    {
        public bool Started;
        public bool Completed;
        public List<Type> ActivityTypes;
        public Dictionary<string, object> Arguments;
        public List<FrameState> Frames = new List<FrameState>();
        public List<BookmarkState> Bookmarks = new List<BookmarkState>();

        public sealed class FrameState
        {
            public int Activity;
            public int Position;
            public bool Busy;
            public Dictionary<string, object> Variables;
        }

        public sealed class BookmarkState
        {
            public string Name;
            public int Owner;
            public BookmarkCallback Callback;
            public int CallbackTarget;
        }
    }
}
