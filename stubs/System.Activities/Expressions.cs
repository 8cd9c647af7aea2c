// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: C# expressions. There is no C# compiler here: an expression is read with reflection,
// and only the forms the workflow files use are understood: a variable or argument name, a member
// of it (name.Member), or a static member of a type (DateTime.Now).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Activities;
using System.Activities.Expressions;

namespace System.Activities.Expressions
{
    /// <summary>Attached to a workflow's root: the namespaces and assemblies its expressions use.</summary>
    public static class TextExpression
    {
        public static IList<string> GetNamespacesForImplementation(object target)
        {
            return ((Activity)target).ImplementationNamespaces;
        }

        public static void SetNamespacesForImplementation(object target, IList<string> namespaces)
        {
            ((Activity)target).ImplementationNamespaces = namespaces;
        }

        public static IList<AssemblyReference> GetReferencesForImplementation(object target)
        {
            return ((Activity)target).ImplementationReferences;
        }

        public static void SetReferencesForImplementation(object target, IList<AssemblyReference> references)
        {
            ((Activity)target).ImplementationReferences = references;
        }
    }

    /// <summary>An assembly that a workflow's expressions use, by name (e.g. "mscorlib").</summary>
    [Content("AssemblyName")]
    public class AssemblyReference
    {
        public AssemblyName AssemblyName { get; set; }
    }
}

namespace Microsoft.CSharp.Activities
{
    /// <summary>A C# expression that gives a value.</summary>
    [Content("ExpressionText")]
    public class CSharpValue<TResult> : Activity<TResult>, IValueExpression
    {
        public CSharpValue()
        {
        }

        public CSharpValue(string expressionText)
        {
            ExpressionText = expressionText;
        }

        public string ExpressionText { get; set; }

        object IValueExpression.Evaluate(WorkflowRun run)
        {
            return CSharpText.Evaluate(run, ExpressionText);
        }
    }

    /// <summary>A C# expression naming a variable or argument that a value is written to.</summary>
    [Content("ExpressionText")]
    public class CSharpReference<TResult> : Activity, IReferenceExpression
    {
        public CSharpReference()
        {
        }

        public CSharpReference(string expressionText)
        {
            ExpressionText = expressionText;
        }

        public string ExpressionText { get; set; }

        void IReferenceExpression.Assign(WorkflowRun run, object value)
        {
            CSharpText.Assign(run, ExpressionText, value);
        }
    }

    internal static class CSharpText
    {
        public static object Evaluate(WorkflowRun run, string text)
        {
            string[] parts = Split(text);
            object value;
            int next = 0;
            if (run.TryGetValue(parts[0], out value))
            {
                next = 1;
            }
            else
            {
                // The longest dotted start that names a type, followed by a static member.
                for (int n = parts.Length - 1; n >= 1 && next == 0; n--)
                {
                    Type type = FindType(run, string.Join(".", parts, 0, n));
                    if (type != null)
                    {
                        value = GetMember(type, null, parts[n], text);
                        next = n + 1;
                    }
                }
                if (next == 0)
                {
                    throw new InvalidOperationException("In the expression '" + text + "', '" + parts[0] + "' is not a variable, an argument or a known type.");
                }
            }
            for (; next < parts.Length; next++)
            {
                if (value == null)
                {
                    throw new NullReferenceException("In the expression '" + text + "', '" + parts[next - 1] + "' is null.");
                }
                value = GetMember(value.GetType(), value, parts[next], text);
            }
            return value;
        }

        public static void Assign(WorkflowRun run, string text, object value)
        {
            string[] parts = Split(text);
            if (parts.Length != 1 || !run.TrySetValue(parts[0], value))
            {
                throw new InvalidOperationException("The expression '" + text + "' is not a variable or argument that can be assigned.");
            }
        }

        static string[] Split(string text)
        {
            string[] parts = (text ?? "").Trim().Split('.').Select(p => p.Trim()).ToArray();
            if (!parts.All(IsIdentifier))
            {
                throw new NotSupportedException("The workflow stand-in understands only C# expressions of the forms " +
                    "name, name.Member and Type.Member, not '" + text + "'.");
            }
            return parts;
        }

        static bool IsIdentifier(string part)
        {
            return part.Length > 0 && (char.IsLetter(part[0]) || part[0] == '_') && part.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        static object GetMember(Type type, object target, string name, string text)
        {
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static | BindingFlags.FlattenHierarchy : BindingFlags.Instance);
            PropertyInfo property = type.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(target, null);
            }
            FieldInfo field = type.GetField(name, flags);
            if (field != null)
            {
                return field.GetValue(target);
            }
            throw new InvalidOperationException("In the expression '" + text + "', " + type.FullName + " has no public " +
                (target == null ? "static " : "") + "property or field '" + name + "'.");
        }

        /// <summary>Looks the name up as written and in each imported namespace, in the loaded assemblies.</summary>
        static Type FindType(WorkflowRun run, string name)
        {
            var candidates = new List<string> { name };
            if (run.Root.ImplementationNamespaces != null)
            {
                candidates.AddRange(run.Root.ImplementationNamespaces.Select(ns => ns + "." + name));
            }
            Type type = Search(candidates);
            if (type == null && run.Root.ImplementationReferences != null)
            {
                foreach (AssemblyReference reference in run.Root.ImplementationReferences)
                {
                    try
                    {
                        Assembly.Load(reference.AssemblyName);
                    }
                    catch (Exception ex) when (ex is System.IO.IOException || ex is BadImageFormatException)
                    {
                        // An assembly that cannot be loaded cannot hold the type either.
                    }
                }
                type = Search(candidates);
            }
            return type;
        }

        static Type Search(List<string> candidates)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string candidate in candidates)
                {
                    Type type = assembly.GetType(candidate, false);
                    if (type != null && type.IsPublic)
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
