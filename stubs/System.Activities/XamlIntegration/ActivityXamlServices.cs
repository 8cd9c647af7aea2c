// Plain stand-in for Windows Workflow Foundation 4 (System.Activities): WF4 is not on Mono and no
// registry serves it. Only what belvoVel's workflow host and the shop's workflow files use.
// This file: loading a workflow from XAML. The XAML is read with System.Xml and built with reflection:
// an element is an object, an attribute or <Type.Property> element sets a property, other child
// elements and text are the type's content ([Content]) or items of a collection. The activities
// namespace maps to this stand-in's types, clr-namespace:X;assembly=Y to types loaded by assembly
// name. Also understood: x:Class, x:Members/x:Property, x:TypeArguments, x:Name, x:Key,
// x:Reference (element or {x:Reference name}), x:Null, x:String and the other x: simple types, and
// attached <Owner.Property> elements through Owner.SetProperty (TextExpression). Elements and
// attributes from other namespaces (designer view state) are skipped.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace System.Activities.XamlIntegration
{
    /// <summary>
    /// Load reads the whole text into an XmlDocument and hands its root element to XamlReader,
    /// which builds the object tree depth first by reflection: each element becomes an instance,
    /// and attributes, property elements and content are set on it as they are met. Every x:Name is
    /// recorded as its object is created, while each x:Reference, whether set as a property or
    /// added to a collection, is queued as a fixup. ReadRoot runs the fixups only after the whole
    /// tree is built, so a reference may name an object that appears later in the file.
    /// ContentAttribute tells ObjectRead which property a type's child elements or text go to.
    /// </summary>
    public class ActivityXamlServicesSettings
    {
        /// <summary>Accepted for the caller's sake; C# expressions here are always read at run time.</summary>
        public bool CompileExpressions { get; set; }
    }

    public static class ActivityXamlServices
    {
        /// <summary>
        /// The settings argument is ignored in this stub, unlike WF4, where CompileExpressions
        /// makes Load compile the workflow's C# expressions; here they are always read at run time.
        /// </summary>
        public static Activity Load(TextReader textReader, ActivityXamlServicesSettings settings)
        {
            var document = new XmlDocument();
            document.Load(textReader);
            return new XamlReader().ReadRoot(document.DocumentElement);
        }
    }

    internal sealed class XamlReader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string ActivitiesNamespace = "http://schemas.microsoft.com/netfx/2009/xaml/activities";

        static readonly string[] ActivitiesClrNamespaces =
        {
            "System.Activities", "System.Activities.Statements", "System.Activities.Expressions",
        };

        static readonly Dictionary<string, Type> XamlTypes = new Dictionary<string, Type>
        {
            { "String", typeof(string) }, { "Boolean", typeof(bool) }, { "Char", typeof(char) },
            { "Byte", typeof(byte) }, { "Int16", typeof(short) }, { "Int32", typeof(int) },
            { "Int64", typeof(long) }, { "Single", typeof(float) }, { "Double", typeof(double) },
            { "Decimal", typeof(decimal) }, { "DateTime", typeof(DateTime) }, { "TimeSpan", typeof(TimeSpan) },
            { "Guid", typeof(Guid) }, { "Uri", typeof(Uri) }, { "Object", typeof(object) },
        };

        /// <summary>A reference by x:Name, resolved once the whole file is read.</summary>
        sealed class NameReference
        {
            public string Name;
        }

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly List<Action> _fixups = new List<Action>();

        public Activity ReadRoot(XmlElement element)
        {
            object root = ReadObject(element, true);
            foreach (Action fixup in _fixups)
            {
                fixup();
            }
            var activity = root as Activity;
            if (activity == null)
            {
                throw new XmlException("The XAML root <" + element.Name + "> is not an activity.");
            }
            return activity;
        }

        static bool IsKnownNamespace(string ns)
        {
            return ns == XamlNamespace || ns == ActivitiesNamespace || ns.StartsWith("clr-namespace:", StringComparison.Ordinal);
        }

        object ReadObject(XmlElement element, bool isRoot)
        {
            if (element.NamespaceURI == XamlNamespace)
            {
                return ReadXamlElement(element);
            }

            Type type = ResolveType(element.NamespaceURI, element.LocalName, ReadTypeArguments(element), element);
            if (isRoot && type == typeof(Activity))
            {
                // <Activity x:Class="..."> with x:Members: a workflow defined by its XAML alone.
                type = typeof(DynamicActivity);
            }
            object instance = Activator.CreateInstance(type, true);

            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.NamespaceURI == XamlNamespace)
                {
                    if (attribute.LocalName == "Name")
                    {
                        // A second object with the same x:Name quietly replaces the first in this
                        // stub, and every reference then resolves to the later one; System.Xaml
                        // rejects a duplicate name within a namescope instead.
                        _names[attribute.Value] = instance;
                    }
                    else if (attribute.LocalName == "Class" && instance is DynamicActivity)
                    {
                        ((DynamicActivity)instance).Name = attribute.Value;
                    }
                }
                else if (attribute.NamespaceURI.Length == 0 && attribute.LocalName.IndexOf('.') < 0)
                {
                    PropertyInfo property = GetProperty(type, attribute.LocalName, element);
                    object value = ReadAttributeValue(attribute.Value, property.PropertyType, element);
                    SetValue(instance, property, value);
                }
                // Attributes in other namespaces (xmlns, designer state) are skipped.
            }

            var content = new List<KeyValuePair<string, object>>();
            string text = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA)
                    {
                        text = (text ?? "") + node.Value;
                    }
                    continue;
                }
                if (!IsKnownNamespace(child.NamespaceURI))
                {
                    continue;
                }
                if (child.NamespaceURI == XamlNamespace && child.LocalName == "Members")
                {
                    // x:Members: the workflow's arguments.
                    AddItems(instance, type.GetProperty("Properties"), ReadItems(child));
                }
                else if (child.LocalName.IndexOf('.') >= 0)
                {
                    ReadPropertyElement(instance, type, element, child);
                }
                else
                {
                    content.Add(new KeyValuePair<string, object>(child.GetAttribute("Key", XamlNamespace), ReadObject(child, false)));
                }
            }

            text = text == null ? null : text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                content.Add(new KeyValuePair<string, object>("", text));
            }
            if (content.Count > 0)
            {
                var contentAttribute = (ContentAttribute)Attribute.GetCustomAttribute(type, typeof(ContentAttribute), true);
                if (contentAttribute != null)
                {
                    PropertyInfo property = type.GetProperty(contentAttribute.Name);
                    if (content.Count == 1 && content[0].Value is string && !property.PropertyType.IsInstanceOfType(content[0].Value))
                    {
                        content[0] = new KeyValuePair<string, object>("", ConvertText((string)content[0].Value, property.PropertyType, element));
                    }
                    AssignItems(instance, property, content);
                }
                else if (instance is IEnumerable)
                {
                    foreach (KeyValuePair<string, object> item in content)
                    {
                        AddItem(instance, item.Key, item.Value);
                    }
                }
                else
                {
                    throw new XmlException("<" + element.Name + "> takes no content.");
                }
            }
            return instance;
        }

        /// <summary>x:Reference, x:Null, x:Property and the x: simple types (x:String ...).</summary>
        object ReadXamlElement(XmlElement element)
        {
            switch (element.LocalName)
            {
                case "Reference":
                    return new NameReference { Name = element.InnerText.Trim() };
                case "Null":
                    return null;
                case "Property":
                    return new DynamicActivityProperty
                    {
                        Name = element.GetAttribute("Name"),
                        Type = ParseTypeName(element.GetAttribute("Type"), element),
                    };
            }
            Type type;
            if (XamlTypes.TryGetValue(element.LocalName, out type))
            {
                return ConvertText(element.InnerText, type, element);
            }
            throw new NotSupportedException("The workflow stand-in does not read <" + element.Name + ">.");
        }

        /// <summary>&lt;Type.Property&gt;: a property of this object, or an attached property (Owner.SetProperty).</summary>
        void ReadPropertyElement(object instance, Type type, XmlElement element, XmlElement child)
        {
            int dot = child.LocalName.LastIndexOf('.');
            string owner = child.LocalName.Substring(0, dot);
            string name = child.LocalName.Substring(dot + 1);
            List<KeyValuePair<string, object>> items = ReadItems(child);

            if (owner == element.LocalName && child.NamespaceURI == element.NamespaceURI)
            {
                AssignItems(instance, GetProperty(type, name, element), items);
                return;
            }

            Type ownerType = ResolveType(child.NamespaceURI, owner, Type.EmptyTypes, child);
            MethodInfo setter = ownerType.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
            if (setter == null || items.Count != 1)
            {
                throw new NotSupportedException("The workflow stand-in does not read <" + child.Name + ">.");
            }
            setter.Invoke(null, new[] { instance, items[0].Value });
        }

        List<KeyValuePair<string, object>> ReadItems(XmlElement parent)
        {
            var items = new List<KeyValuePair<string, object>>();
            foreach (XmlElement child in parent.ChildNodes.OfType<XmlElement>().Where(c => IsKnownNamespace(c.NamespaceURI)))
            {
                items.Add(new KeyValuePair<string, object>(child.GetAttribute("Key", XamlNamespace), ReadObject(child, false)));
            }
            return items;
        }

        /// <summary>One value for a settable property of its type is set; otherwise the items are added to the property's collection.</summary>
        void AssignItems(object instance, PropertyInfo property, List<KeyValuePair<string, object>> items)
        {
            if (items.Count == 1 && property.GetSetMethod() != null &&
                (items[0].Value == null || items[0].Value is NameReference || property.PropertyType.IsInstanceOfType(items[0].Value)))
            {
                SetValue(instance, property, items[0].Value);
            }
            else
            {
                AddItems(instance, property, items);
            }
        }

        void SetValue(object instance, PropertyInfo property, object value)
        {
            var reference = value as NameReference;
            if (reference != null)
            {
                _fixups.Add(() => property.SetValue(instance, Lookup(reference)));
            }
            else
            {
                property.SetValue(instance, value);
            }
        }

        void AddItems(object instance, PropertyInfo property, List<KeyValuePair<string, object>> items)
        {
            object collection = property.GetValue(instance);
            if (collection == null)
            {
                throw new NotSupportedException("The property " + property.Name + " takes one value, not " + items.Count + ".");
            }
            foreach (KeyValuePair<string, object> item in items)
            {
                AddItem(collection, item.Key, item.Value);
            }
        }

        /// <summary>Adds to a dictionary (by x:Key) or a list; a reference is added once resolved.</summary>
        void AddItem(object collection, string key, object value)
        {
            var reference = value as NameReference;
            if (reference != null)
            {
                _fixups.Add(() => AddItem(collection, key, Lookup(reference)));
                return;
            }
            var dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                Type keyType = collection.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object);
                dictionary[ConvertText(key, keyType, null)] = value;
                return;
            }
            var list = collection as IList;
            if (list != null)
            {
                list.Add(value);
                return;
            }
            MethodInfo add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);
            if (add == null)
            {
                throw new NotSupportedException("Cannot add items to a " + collection.GetType().Name + ".");
            }
            add.Invoke(collection, new[] { value });
        }

        object Lookup(NameReference reference)
        {
            object value;
            if (!_names.TryGetValue(reference.Name, out value))
            {
                throw new XmlException("x:Reference: nothing is named '" + reference.Name + "'.");
            }
            return value;
        }

        static PropertyInfo GetProperty(Type type, string name, XmlElement element)
        {
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                throw new XmlException("<" + element.Name + ">: " + type.Name + " has no property " + name + ".");
            }
            return property;
        }

        /// <summary>An attribute's text: {x:Reference name}, {x:Null}, or a value converted from text.</summary>
        object ReadAttributeValue(string text, Type type, XmlElement element)
        {
            if (text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal))
            {
                string[] parts = text.Trim('{', '}').Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string[] qualified = parts[0].Split(':');
                string ns = element.GetNamespaceOfPrefix(qualified.Length == 2 ? qualified[0] : "");
                string name = qualified[qualified.Length - 1];
                if (ns == XamlNamespace && name == "Reference" && parts.Length == 2)
                {
                    return new NameReference { Name = parts[1].Trim() };
                }
                if (ns == XamlNamespace && name == "Null")
                {
                    return null;
                }
                // Only {x:Reference name} and {x:Null} are understood in this stub; any other
                // markup extension, such as {x:Type} or {x:Static}, throws here, where System.Xaml
                // would evaluate it.
                throw new NotSupportedException("The workflow stand-in does not read the markup extension " + text + ".");
            }
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                text = text.Substring(2);
            }
            return ConvertText(text, type, element);
        }

        /// <summary>Text as a value of the type: simple values, types, InArgument&lt;T&gt; constants, ctor(string).</summary>
        object ConvertText(string text, Type type, XmlElement element)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type == typeof(Type))
            {
                return ParseTypeName(text, element);
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.Parse(target, text.Trim());
            }
            if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(InArgument<>))
            {
                Type valueType = target.GetGenericArguments()[0];
                return Activator.CreateInstance(target, ConvertText(text, valueType, element));
            }
            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(text.Trim(), target, CultureInfo.InvariantCulture);
            }
            ConstructorInfo fromString = target.GetConstructor(new[] { typeof(string) });
            if (fromString != null)
            {
                return fromString.Invoke(new object[] { text.Trim() });
            }
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(text.Trim());
            }
            throw new NotSupportedException("The workflow stand-in cannot read '" + text + "' as a " + type.Name + ".");
        }

        Type[] ReadTypeArguments(XmlElement element)
        {
            string text = element.GetAttribute("TypeArguments", XamlNamespace);
            if (string.IsNullOrEmpty(text))
            {
                return Type.EmptyTypes;
            }
            int position = 0;
            Type[] arguments = ParseTypeList(text, ref position, element);
            if (position != text.Length)
            {
                throw new XmlException("Cannot read x:TypeArguments=\"" + text + "\".");
            }
            return arguments;
        }

        /// <summary>A XAML type name: prefix:Name, with generic arguments in brackets: InOutArgument(fm:Order).</summary>
        Type ParseTypeName(string text, XmlElement element)
        {
            int position = 0;
            Type type = ParseType(text, ref position, element);
            SkipSpaces(text, ref position);
            if (position != text.Length)
            {
                throw new XmlException("Cannot read the type name '" + text + "'.");
            }
            return type;
        }

        Type[] ParseTypeList(string text, ref int position, XmlElement element)
        {
            var types = new List<Type> { ParseType(text, ref position, element) };
            SkipSpaces(text, ref position);
            while (position < text.Length && text[position] == ',')
            {
                position++;
                types.Add(ParseType(text, ref position, element));
                SkipSpaces(text, ref position);
            }
            return types.ToArray();
        }

        Type ParseType(string text, ref int position, XmlElement element)
        {
            SkipSpaces(text, ref position);
            int start = position;
            while (position < text.Length && text[position] != '(' && text[position] != ')' && text[position] != ',' && !char.IsWhiteSpace(text[position]))
            {
                position++;
            }
            string qualified = text.Substring(start, position - start);
            Type[] arguments = Type.EmptyTypes;
            SkipSpaces(text, ref position);
            if (position < text.Length && text[position] == '(')
            {
                position++;
                arguments = ParseTypeList(text, ref position, element);
                if (position >= text.Length || text[position] != ')')
                {
                    throw new XmlException("Cannot read the type name '" + text + "'.");
                }
                position++;
            }
            int colon = qualified.IndexOf(':');
            string prefix = colon < 0 ? "" : qualified.Substring(0, colon);
            string ns = element.GetNamespaceOfPrefix(prefix);
            return ResolveType(ns, qualified.Substring(colon + 1), arguments, element);
        }

        static void SkipSpaces(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }

        static Type ResolveType(string ns, string name, Type[] arguments, XmlElement element)
        {
            string clrName = arguments.Length == 0 ? name : name + "`" + arguments.Length;
            Type type = null;
            if (ns == XamlNamespace)
            {
                XamlTypes.TryGetValue(name, out type);
            }
            else if (ns == ActivitiesNamespace)
            {
                Assembly self = typeof(Activity).Assembly;
                type = ActivitiesClrNamespaces.Select(n => self.GetType(n + "." + clrName, false)).FirstOrDefault(t => t != null);
            }
            else if (ns != null && ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // clr-namespace:X;assembly=Y
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string assemblyName = parts.Skip(1).Select(p => p.Trim())
                    .Where(p => p.StartsWith("assembly=", StringComparison.Ordinal))
                    .Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
                Assembly assembly = assemblyName == null ? typeof(Activity).Assembly : FindAssembly(assemblyName);
                type = assembly.GetType(parts[0] + "." + clrName, false);
            }
            if (type == null)
            {
                throw new XmlException("<" + element.Name + ">: the type " + name + " in " + ns + " is not known.");
            }
            return arguments.Length == 0 ? type : type.MakeGenericType(arguments);
        }

        /// <summary>An assembly by simple name: one already loaded, else loaded by name.</summary>
        static Assembly FindAssembly(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                ?? Assembly.Load(name);
        }
    }
}

namespace System.Activities
{
    /// <summary>Names the property that a type's XAML content (child elements or text) goes to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    internal sealed class ContentAttribute : Attribute
    {
        public ContentAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
