// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: arguments (bound to an expression) and variables.
using System.Globalization;

namespace System.Activities
{
    /// <summary>An expression that gives a value (C# value, literal).</summary>
    internal interface IValueExpression
    {
        object Evaluate(WorkflowRun run);
    }

    /// <summary>An expression that names a place a value can be written to (C# reference).</summary>
    internal interface IReferenceExpression
    {
        void Assign(WorkflowRun run, object value);
    }

    /// <summary>Carries data into or out of an activity through the expression it is bound to.</summary>
    [Content("Expression")]
    public abstract class Argument
    {
        internal Argument()
        {
        }

        public Activity Expression { get; set; }

        internal abstract Type ArgumentType { get; }

        /// <summary>The bound expression's value; an unbound argument gives its type's default.</summary>
        internal object Get(WorkflowRun run)
        {
            if (Expression == null)
            {
                return Values.DefaultOf(ArgumentType);
            }
            var value = Expression as IValueExpression;
            if (value == null)
            {
                throw new InvalidOperationException("The expression " + Expression.GetType().Name + " does not give a value.");
            }
            return Values.ConvertTo(value.Evaluate(run), ArgumentType);
        }

        /// <summary>Writes through the bound reference; an unbound argument drops the value.</summary>
        internal void Set(WorkflowRun run, object value)
        {
            if (Expression == null)
            {
                return;
            }
            var reference = Expression as IReferenceExpression;
            if (reference == null)
            {
                throw new InvalidOperationException("The expression " + Expression.GetType().Name + " cannot be assigned to.");
            }
            reference.Assign(run, Values.ConvertTo(value, ArgumentType));
        }
    }

    public abstract class InArgument : Argument
    {
        internal InArgument()
        {
        }
    }

    public sealed class InArgument<T> : InArgument
    {
        public InArgument()
        {
        }

        /// <summary>An argument with a fixed value (a XAML attribute such as BookmarkName="shipping").</summary>
        public InArgument(T constValue)
        {
            Expression = new Constant<T>(constValue);
        }

        internal override Type ArgumentType
        {
            get { return typeof(T); }
        }
    }

    public abstract class OutArgument : Argument
    {
        internal OutArgument()
        {
        }
    }

    public sealed class OutArgument<T> : OutArgument
    {
        internal override Type ArgumentType
        {
            get { return typeof(T); }
        }

        public void Set(ActivityContext context, T value)
        {
            Set(context.Run, value);
        }
    }

    public abstract class InOutArgument : Argument
    {
        internal InOutArgument()
        {
        }
    }

    public sealed class InOutArgument<T> : InOutArgument
    {
        internal override Type ArgumentType
        {
            get { return typeof(T); }
        }
    }

    /// <summary>A named value held by the activity that declares it, for the run's lifetime there.</summary>
    public abstract class Variable
    {
        internal Variable()
        {
        }

        public string Name { get; set; }

        internal abstract object CreateValue(WorkflowRun run);
    }

    public sealed class Variable<T> : Variable
    {
        /// <summary>The value the variable starts with (evaluated when its activity starts).</summary>
        public Activity<T> Default { get; set; }

        internal override object CreateValue(WorkflowRun run)
        {
            var value = Default as IValueExpression;
            return value == null ? default(T) : Values.ConvertTo(value.Evaluate(run), typeof(T));
        }
    }

    /// <summary>A fixed value.</summary>
    internal sealed class Constant<T> : Activity<T>, IValueExpression
    {
        readonly T _value;

        public Constant(T value)
        {
            _value = value;
        }

        public object Evaluate(WorkflowRun run)
        {
            return _value;
        }
    }

    internal static class Values
    {
        public static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>Passes a value of the right type through; converts simple values (such as text).</summary>
        public static object ConvertTo(object value, Type type)
        {
            if (value == null)
            {
                return DefaultOf(type);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum && value is string)
            {
                return Enum.Parse(target, (string)value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            throw new InvalidCastException("Cannot use a " + value.GetType().FullName + " as a " + type.FullName + ".");
        }
    }
}
