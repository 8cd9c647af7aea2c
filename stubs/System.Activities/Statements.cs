// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the statements basket.xaml (Sequence, Assign, InvokeMethod) and Checkout.xaml
// (Flowchart, FlowStep, FlowSwitch) are written with.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace System.Activities.Statements
{
    /// <summary>Runs its activities one after another. Frame position: the next activity to run.</summary>
    [Content("Activities")]
    public sealed class Sequence : Activity
    {
        public Sequence()
        {
            Activities = new Collection<Activity>();
            Variables = new Collection<Variable>();
        }

        public Collection<Activity> Activities { get; private set; }

        public Collection<Variable> Variables { get; private set; }

        internal override IEnumerable<Activity> GetChildren()
        {
            return Activities;
        }

        internal override IEnumerable<Variable> GetVariables()
        {
            return Variables;
        }

        internal override void Step(WorkflowRun run, Frame frame)
        {
            if (frame.Position < Activities.Count)
            {
                run.Push(Activities[frame.Position++]);
            }
            else
            {
                run.Pop();
            }
        }
    }

    /// <summary>Writes the value of Value to the place To names.</summary>
    public sealed class Assign : Activity
    {
        public OutArgument To { get; set; }

        public InArgument Value { get; set; }

        internal override void Step(WorkflowRun run, Frame frame)
        {
            object value = Value == null ? null : Value.Get(run);
            if (To != null)
            {
                To.Set(run, value);
            }
            run.Pop();
        }
    }

    /// <summary>
    /// Calls a public method on TargetObject's value, or a public static method of TargetType, with
    /// the values of Parameters (matched by their types); the result is dropped.
    /// </summary>
    [Content("Parameters")]
    public sealed class InvokeMethod : Activity
    {
        public InvokeMethod()
        {
            Parameters = new Collection<Argument>();
        }

        public string MethodName { get; set; }

        public InArgument TargetObject { get; set; }

        public Type TargetType { get; set; }

        public Collection<Argument> Parameters { get; private set; }

        internal override void Step(WorkflowRun run, Frame frame)
        {
            object target = TargetObject == null ? null : TargetObject.Get(run);
            if (target == null && TargetType == null)
            {
                throw new InvalidOperationException("InvokeMethod '" + MethodName + "': the target object is null.");
            }
            Type type = target == null ? TargetType : target.GetType();
            Type[] types = Parameters.Select(p => p.ArgumentType).ToArray();
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo method = type.GetMethod(MethodName, flags, null, types, null);
            if (method == null)
            {
                throw new InvalidOperationException("InvokeMethod: " + type.FullName + " has no public " + (target == null ? "static " : "") +
                    "method " + MethodName + "(" + string.Join(", ", types.Select(t => t.Name)) + ").");
            }
            method.Invoke(target, Parameters.Select(p => p.Get(run)).ToArray());
            run.Pop();
        }
    }

    /// <summary>A point in a flowchart.</summary>
    public abstract class FlowNode
    {
        internal FlowNode()
        {
        }

        /// <summary>The nodes this one can lead to.</summary>
        internal abstract IEnumerable<FlowNode> GetTargets();
    }

    /// <summary>Runs Action, then goes on to Next (none: the flowchart completes).</summary>
    [Content("Action")]
    public sealed class FlowStep : FlowNode
    {
        public Activity Action { get; set; }

        public FlowNode Next { get; set; }

        internal override IEnumerable<FlowNode> GetTargets()
        {
            yield return Next;
        }
    }

    /// <summary>Goes on to the case whose key equals Expression's value, else to Default.</summary>
    [Content("Cases")]
    public sealed class FlowSwitch<T> : FlowNode, ISwitch
    {
        public FlowSwitch()
        {
            Cases = new Dictionary<T, FlowNode>();
        }

        public Activity<T> Expression { get; set; }

        public FlowNode Default { get; set; }

        public IDictionary<T, FlowNode> Cases { get; private set; }

        internal override IEnumerable<FlowNode> GetTargets()
        {
            return Cases.Values.Concat(new[] { Default });
        }

        FlowNode ISwitch.Choose(WorkflowRun run)
        {
            var expression = Expression as IValueExpression;
            if (expression == null)
            {
                throw new InvalidOperationException("FlowSwitch needs an Expression.");
            }
            object value = Values.ConvertTo(expression.Evaluate(run), typeof(T));
            FlowNode next;
            if (value != null && Cases.TryGetValue((T)value, out next))
            {
                return next;
            }
            return Default;
        }
    }

    internal interface ISwitch
    {
        FlowNode Choose(WorkflowRun run);
    }

    /// <summary>
    /// Runs its nodes from StartNode along the links; a link to no node completes it. Frame
    /// position: 0 before the start, else the current node's place in AllNodes plus one; Busy: the
    /// current step's action is running.
    /// </summary>
    [Content("Nodes")]
    public sealed class Flowchart : Activity
    {
        List<FlowNode> _allNodes;

        public Flowchart()
        {
            Nodes = new Collection<FlowNode>();
            Variables = new Collection<Variable>();
        }

        public FlowNode StartNode { get; set; }

        public Collection<FlowNode> Nodes { get; private set; }

        public Collection<Variable> Variables { get; private set; }

        /// <summary>Every node, listed or only linked to, in a fixed order.</summary>
        List<FlowNode> AllNodes
        {
            get
            {
                if (_allNodes == null)
                {
                    _allNodes = new List<FlowNode>();
                    Collect(StartNode);
                    foreach (FlowNode node in Nodes)
                    {
                        Collect(node);
                    }
                }
                return _allNodes;
            }
        }

        void Collect(FlowNode node)
        {
            if (node == null || _allNodes.Contains(node))
            {
                return;
            }
            _allNodes.Add(node);
            foreach (FlowNode target in node.GetTargets())
            {
                Collect(target);
            }
        }

        internal override IEnumerable<Activity> GetChildren()
        {
            return AllNodes.OfType<FlowStep>().Select(s => s.Action).Where(a => a != null);
        }

        internal override IEnumerable<Variable> GetVariables()
        {
            return Variables;
        }

        internal override void Step(WorkflowRun run, Frame frame)
        {
            if (frame.Position == 0)
            {
                frame.Position = AllNodes.IndexOf(StartNode) + 1;
            }
            while (frame.Position > 0)
            {
                FlowNode node = AllNodes[frame.Position - 1];
                FlowNode next;
                var step = node as FlowStep;
                if (step != null)
                {
                    if (!frame.Busy && step.Action != null)
                    {
                        frame.Busy = true;
                        run.Push(step.Action);
                        return;
                    }
                    // The action has completed (or there is none): follow the link.
                    frame.Busy = false;
                    next = step.Next;
                }
                else
                {
                    next = ((ISwitch)node).Choose(run);
                }
                frame.Position = AllNodes.IndexOf(next) + 1;
            }
            run.Pop();
        }
    }
}
