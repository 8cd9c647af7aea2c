// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: the activity a XAML file's root <Activity x:Class="..."> loads as: its x:Members
// are the workflow's arguments and its content is the body that runs.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Activities
{
    [Content("Implementation")]
    internal sealed class DynamicActivity : Activity
    {
        public DynamicActivity()
        {
            Properties = new Collection<DynamicActivityProperty>();
        }

        /// <summary>The x:Class name.</summary>
        public string Name { get; set; }

        public Collection<DynamicActivityProperty> Properties { get; private set; }

        public Activity Implementation { get; set; }

        internal override IEnumerable<Activity> GetChildren()
        {
            if (Implementation != null)
            {
                yield return Implementation;
            }
        }

        /// <summary>Frame position 0: the body has not been started.</summary>
        internal override void Step(WorkflowRun run, Frame frame)
        {
            if (frame.Position == 0 && Implementation != null)
            {
                frame.Position = 1;
                run.Push(Implementation);
            }
            else
            {
                run.Pop();
            }
        }

        /// <summary>
        /// Every argument starts at its type's default; each input must name an in or in/out argument.
        /// </summary>
        internal override Dictionary<string, object> CreateArguments(IDictionary<string, object> inputs)
        {
            var arguments = new Dictionary<string, object>();
            foreach (DynamicActivityProperty property in Properties.Where(p => p.IsArgument))
            {
                arguments[property.Name] = Values.DefaultOf(property.ValueType);
            }
            if (inputs != null)
            {
                foreach (KeyValuePair<string, object> input in inputs)
                {
                    DynamicActivityProperty property = Properties.FirstOrDefault(p => p.Name == input.Key && p.IsInput);
                    if (property == null)
                    {
                        throw new ArgumentException("The workflow " + Name + " has no input argument named '" + input.Key + "'.", nameof(inputs));
                    }
                    arguments[input.Key] = Values.ConvertTo(input.Value, property.ValueType);
                }
            }
            return arguments;
        }

        internal override IDictionary<string, object> GetOutputs(Dictionary<string, object> arguments)
        {
            return Properties.Where(p => p.IsOutput).ToDictionary(p => p.Name, p => arguments[p.Name]);
        }
    }

    /// <summary>An x:Property of the workflow, e.g. Name="order" Type="InOutArgument(fm:Order)".</summary>
    internal sealed class DynamicActivityProperty
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public bool IsArgument
        {
            get { return typeof(Argument).IsAssignableFrom(Type) && Type.IsGenericType; }
        }

        public bool IsInput
        {
            get { return typeof(InArgument).IsAssignableFrom(Type) || typeof(InOutArgument).IsAssignableFrom(Type); }
        }

        public bool IsOutput
        {
            get { return typeof(OutArgument).IsAssignableFrom(Type) || typeof(InOutArgument).IsAssignableFrom(Type); }
        }

        /// <summary>The type of the value the argument carries.</summary>
        public Type ValueType
        {
            get { return Type.GetGenericArguments()[0]; }
        }
    }
}
