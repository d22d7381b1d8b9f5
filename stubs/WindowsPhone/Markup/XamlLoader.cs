// Stand-in for Silverlight for Windows Phone: the XAML parser behind Application.LoadComponent and XamlReader.Load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Reads XAML text into the objects it describes.
    /// </summary>
    public static class XamlReader
    {
        /// <summary>
        /// Builds the object tree of the XAML; event handlers bind to methods of its root object.
        /// </summary>
        public static object Load(string xaml)
        {
            // Event attributes here are bound to methods of the root object built from this XAML,
            // while Silverlight's XamlReader.Load rejects XAML that declares event handlers.
            return XamlLoader.Build(XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root, new XamlContext(), null);
        }
    }

    /// <summary>
    /// The error of a XAML document that cannot be built, with the place of the element that failed.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException, int lineNumber, int linePosition)
            : base(message, innerException)
        {
            this.LineNumber = lineNumber;
            this.LinePosition = linePosition;
        }

        public int LineNumber { get; private set; }

        public int LinePosition { get; private set; }
    }

    /// <summary>
    /// What the objects of one build share: the component whose methods handle events, the templated
    /// parent, and the objects being built around the current one (searched for resources).
    /// </summary>
    internal class XamlContext
    {
        internal object Component;
        internal DependencyObject TemplatedParent;
        internal List<object> Stack = new List<object>();
    }

    /// <summary>
    /// Builds objects from XAML elements: types, attributes, property elements, content, templates, styles.
    /// </summary>
    internal static class XamlLoader
    {
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] DefaultClrNamespaces = new string[]
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "Microsoft.Phone.Controls", "Microsoft.Phone.Shell",
        };

        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        /// <summary>
        /// Fills the component from the embedded XAML the uri names ("/Assembly;component/Views/Page.xaml").
        /// </summary>
        internal static void LoadComponent(object component, Uri uri)
        {
            string text = uri.OriginalString;
            Assembly assembly = component.GetType().Assembly;
            string path = text.TrimStart('/');
            int marker = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (marker >= 0)
            {
                assembly = FindAssembly(text.Substring(0, marker).TrimStart('/')) ?? assembly;
                path = text.Substring(marker + ";component/".Length);
            }
            XDocument document = ReadResource(assembly, path);
            if (document == null)
            {
                throw new IOException(string.Format("No embedded XAML '{0}' in {1}.", path, assembly.GetName().Name));
            }
            XamlContext context = new XamlContext();
            context.Component = component;
            Build(document.Root, context, component);
        }

        /// <summary>
        /// The embedded XAML whose LogicalName is that path, or null.
        /// </summary>
        internal static XDocument ReadResource(Assembly assembly, string path)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return null;
            }
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return XDocument.Load(stream, LoadOptions.SetLineInfo);
            }
        }

        private static Assembly FindAssembly(string name)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            try
            {
                return loaded ?? Assembly.Load(new AssemblyName(name));
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one element (or fills the existing object with it): resources, attributes, then children in order.
        /// </summary>
        internal static object Build(XElement element, XamlContext context, object existing)
        {
            object instance = existing;
            bool pushed = false;
            try
            {
                if (instance == null)
                {
                    Type type = ResolveType(element.Name);
                    XAttribute targetType = element.Attribute("TargetType");
                    instance = type == typeof(Style) && targetType != null ? new Style(ResolveTypeName(targetType.Value, element)) : Activator.CreateInstance(type);
                }
                context.Component = context.Component ?? instance;
                context.Stack.Add(instance);
                pushed = true;
                foreach (XElement child in element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources")))
                {
                    ApplyPropertyElement(instance, child, context);
                }
                foreach (XAttribute attribute in element.Attributes())
                {
                    ApplyAttribute(instance, attribute, element, context);
                }
                FrameworkTemplate template = instance as FrameworkTemplate;
                if (template != null)
                {
                    MakeFactory(template, element.Elements().FirstOrDefault(e => !IsPropertyElement(e)), context);
                    return instance;
                }
                foreach (XNode node in element.Nodes())
                {
                    XElement child = node as XElement;
                    XText text = node as XText;
                    if (child != null && IsPropertyElement(child))
                    {
                        if (!child.Name.LocalName.EndsWith(".Resources"))
                        {
                            ApplyPropertyElement(instance, child, context);
                        }
                    }
                    else if (child != null)
                    {
                        object value = Build(child, context, null);
                        AddContent(instance, value, KeyOf(child, value, context), child);
                    }
                    else if (text != null && text.Value.Trim().Length > 0)
                    {
                        AddContent(instance, text.Value.Trim(), null, element);
                    }
                }
            }
            catch (Exception e)
            {
                XamlParseException parse = e as XamlParseException;
                if (parse != null && parse.LineNumber > 0)
                {
                    throw;
                }
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                IXmlLineInfo line = element;
                throw new XamlParseException(string.Format("{0} (line {1}, <{2}>)", cause.Message, line.LineNumber, element.Name.LocalName), cause, line.LineNumber, line.LinePosition);
            }
            finally
            {
                if (pushed)
                {
                    context.Stack.RemoveAt(context.Stack.Count - 1);
                }
            }
            return instance;
        }

        /// <summary>
        /// A template keeps its XML: each LoadContent / ApplyTemplate builds a new copy, events still going to the component.
        /// </summary>
        private static void MakeFactory(FrameworkTemplate template, XElement content, XamlContext context)
        {
            object component = context.Component;
            List<object> around = new List<object>(context.Stack);
            template.Factory = delegate(DependencyObject templatedParent)
            {
                if (content == null)
                {
                    return null;
                }
                XamlContext inner = new XamlContext();
                inner.Component = component;
                inner.TemplatedParent = templatedParent;
                inner.Stack = new List<object>(around);
                return (DependencyObject)Build(content, inner, null);
            };
        }

        private static bool IsPropertyElement(XElement element)
        {
            return element.Name.LocalName.IndexOf('.') > 0;
        }

        /// <summary>
        /// The key of a resource: x:Key, else a Style's TargetType, else x:Name.
        /// </summary>
        private static object KeyOf(XElement element, object value, XamlContext context)
        {
            XAttribute key = element.Attribute(XName.Get("Key", XamlNamespace));
            XAttribute name = element.Attribute(XName.Get("Name", XamlNamespace));
            if (key != null)
            {
                return XamlValues.ProvideValue(key.Value, element, context);
            }
            if (value is Style)
            {
                return ((Style)value).TargetType;
            }
            return name != null ? name.Value : null;
        }

        private static void ApplyAttribute(object instance, XAttribute attribute, XElement element, XamlContext context)
        {
            string name = attribute.Name.LocalName;
            // An x:Name on an object that is not a FrameworkElement is dropped in this stub, while
            // Silverlight still registers it in the namescope, so FindName can return it (a named
            // Storyboard in resources, for example).
            if (name == "Name" && (attribute.Name.NamespaceName == XamlNamespace || instance is FrameworkElement))
            {
                // FindName and GetTemplateChild look for elements by Name.
                if (instance is FrameworkElement)
                {
                    ((FrameworkElement)instance).Name = attribute.Value;
                }
                return;
            }
            if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || (instance is Style && name == "TargetType"))
            {
                return;
            }
            if (instance is Setter && (name == "Property" || name == "Value"))
            {
                ApplySetterAttribute((Setter)instance, name, attribute.Value, element, context);
                return;
            }
            EventInfo eventInfo = name.IndexOf('.') < 0 ? instance.GetType().GetEvent(name) : null;
            if (eventInfo != null)
            {
                AttachEvent(instance, eventInfo, attribute.Value, context.Component);
                return;
            }
            object value = XamlValues.ProvideValue(attribute.Value, element, context);
            if (value != XamlValues.Skip)
            {
                SetMember(instance, name, value, element);
            }
        }

        /// <summary>
        /// Setter.Property names a property of the style's TargetType ("Template", "Canvas.Left"); Value takes its type.
        /// </summary>
        private static void ApplySetterAttribute(Setter setter, string name, string text, XElement element, XamlContext context)
        {
            if (name == "Value")
            {
                object value = XamlValues.ProvideValue(text, element, context);
                setter.Value = setter.Property != null ? XamlValues.Convert(value, setter.Property.PropertyType, element) : value;
                return;
            }
            Style style = (Style)context.Stack.LastOrDefault(o => o is Style);
            Type owner = style != null ? style.TargetType : null;
            int dot = text.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(text.Substring(0, dot), element);
            }
            setter.Property = owner != null ? FindDependencyProperty(owner, text.Substring(dot + 1)) : null;
            if (setter.Property == null)
            {
                throw new XamlParseException(string.Format("Setter: no property '{0}' on {1}.", text, owner));
            }
        }

        /// <summary>
        /// Binds the event to the component's method of that name (public or not).
        /// </summary>
        private static void AttachEvent(object instance, EventInfo eventInfo, string handler, object component)
        {
            MethodInfo method = null;
            for (Type type = component.GetType(); type != null && method == null; type = type.BaseType)
            {
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == handler);
            }
            if (method == null)
            {
                throw new XamlParseException(string.Format("No method '{0}' on {1} for the event {2}.", handler, component.GetType().Name, eventInfo.Name));
            }
            eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
        }

        /// <summary>
        /// Sets a property ("Width") or an attached property ("Canvas.Left", by SetLeft or the LeftProperty field);
        /// a Binding is set with SetBinding.
        /// </summary>
        internal static void SetMember(object instance, string name, object value, XElement element)
        {
            Type type = instance.GetType();
            bool attached = false;
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                type = ResolveTypeName(name.Substring(0, dot), element);
                name = name.Substring(dot + 1);
                attached = !type.IsInstanceOfType(instance) || type.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static) != null;
            }
            DependencyProperty dp = FindDependencyProperty(type, name);
            if (value is Binding && dp != null && instance is FrameworkElement)
            {
                ((FrameworkElement)instance).SetBinding(dp, (Binding)value);
                return;
            }
            MethodInfo setMethod = attached ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2) : null;
            PropertyInfo property = attached ? null : FindProperty(type, name);
            if (setMethod != null)
            {
                setMethod.Invoke(null, new object[] { instance, XamlValues.Convert(value, setMethod.GetParameters()[1].ParameterType, element) });
            }
            else if (property != null && property.GetSetMethod() != null)
            {
                property.SetValue(instance, XamlValues.Convert(value, property.PropertyType, element), null);
            }
            else if (dp != null && instance is DependencyObject)
            {
                ((DependencyObject)instance).SetValue(dp, XamlValues.Convert(value, dp.PropertyType, element));
            }
            else
            {
                throw new XamlParseException(string.Format("{0} has no settable property '{1}'.", instance.GetType().Name, name));
            }
        }

        /// <summary>
        /// &lt;Owner.Property&gt;: a single value of the property's type is set; other children are added to the
        /// property's collection (Resources, MenuItems, ApplicationLifetimeObjects), each as soon as it is built.
        /// </summary>
        private static void ApplyPropertyElement(object instance, XElement propertyElement, XamlContext context)
        {
            string local = propertyElement.Name.LocalName;
            int dot = local.LastIndexOf('.');
            Type owner = ResolveType(propertyElement.Name.Namespace + local.Substring(0, dot));
            string name = local.Substring(dot + 1);
            string prefix = propertyElement.GetPrefixOfNamespace(propertyElement.Name.Namespace);
            string member = owner.IsInstanceOfType(instance) ? name : (prefix != null ? prefix + ":" + local : local);
            List<XElement> children = propertyElement.Elements().ToList();
            if (children.Count == 0)
            {
                SetMember(instance, member, XamlValues.ProvideValue(propertyElement.Value.Trim(), propertyElement, context), propertyElement);
                return;
            }
            PropertyInfo property = owner.IsInstanceOfType(instance) ? FindProperty(instance.GetType(), name) : null;
            DependencyProperty dp = FindDependencyProperty(owner, name);
            Type propertyType = property != null ? property.PropertyType : (dp != null ? dp.PropertyType : typeof(object));
            object collection = null;
            for (int i = 0; i < children.Count; i++)
            {
                object value = Build(children[i], context, null);
                if (children.Count == 1 && propertyType.IsInstanceOfType(value))
                {
                    SetMember(instance, member, value, propertyElement);
                    return;
                }
                if (collection == null && property != null)
                {
                    collection = property.GetGetMethod() != null ? property.GetValue(instance, null) : null;
                    if (collection == null && property.GetSetMethod() != null && !propertyType.IsAbstract)
                    {
                        collection = Activator.CreateInstance(propertyType);
                        property.SetValue(instance, collection, null);
                    }
                }
                if (collection == null)
                {
                    throw new XamlParseException(string.Format("Cannot add to {0}.", local));
                }
                AddItem(collection, value, KeyOf(children[i], value, context));
            }
        }

        /// <summary>
        /// A child: sets the content property ([ContentProperty]) or is added to it, or to the object itself when
        /// that is a collection or a ResourceDictionary.
        /// </summary>
        private static void AddContent(object instance, object value, object key, XElement element)
        {
            ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(instance.GetType(), typeof(ContentPropertyAttribute), true);
            if (content != null && !(instance is ResourceDictionary))
            {
                PropertyInfo property = FindProperty(instance.GetType(), content.Name);
                object current = property != null && property.GetGetMethod() != null ? property.GetValue(instance, null) : null;
                bool settable = property == null || value is string || (property.GetSetMethod() != null && property.PropertyType.IsInstanceOfType(value));
                if (current == null || settable || !IsCollection(current))
                {
                    SetMember(instance, content.Name, value, element);
                    return;
                }
                instance = current;
            }
            if (!IsCollection(instance))
            {
                throw new XamlParseException(string.Format("{0} takes no content.", instance.GetType().Name));
            }
            AddItem(instance, value, key);
        }

        private static bool IsCollection(object value)
        {
            return value is IList || value is ResourceDictionary;
        }

        private static void AddItem(object collection, object value, object key)
        {
            ResourceDictionary dictionary = collection as ResourceDictionary;
            if (dictionary == null)
            {
                ((IList)collection).Add(value);
            }
            else if (key == null)
            {
                throw new XamlParseException(string.Format("The resource {0} needs an x:Key.", value));
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field != null ? field.GetValue(null) as DependencyProperty : null;
        }

        /// <summary>
        /// "prefix:Name", or "Name" in the default namespace, as seen from that element.
        /// </summary>
        internal static Type ResolveTypeName(string qualifiedName, XElement element)
        {
            int colon = qualifiedName.IndexOf(':');
            XNamespace ns = colon > 0 ? element.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon)) : element.GetDefaultNamespace();
            if (ns == null)
            {
                throw new XamlParseException(string.Format("Unknown prefix in '{0}'.", qualifiedName));
            }
            return ResolveType(ns + qualifiedName.Substring(colon + 1));
        }

        /// <summary>
        /// The presentation namespace is the stand-in's platform namespaces; "clr-namespace:X;assembly=Y" is X in Y,
        /// or in any loaded assembly.
        /// </summary>
        private static Type ResolveType(XName name)
        {
            Type type;
            lock (Types)
            {
                if (Types.TryGetValue(name.ToString(), out type))
                {
                    return type;
                }
            }
            string ns = name.NamespaceName;
            List<Assembly> assemblies = new List<Assembly>();
            List<string> namespaces = new List<string>();
            if (ns == PresentationNamespace || ns.Length == 0)
            {
                assemblies.Add(typeof(XamlLoader).Assembly);
                namespaces.AddRange(DefaultClrNamespaces);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                namespaces.Add(parts[0].Trim());
                if (parts.Length > 1 && parts[1].Trim().StartsWith("assembly="))
                {
                    assemblies.Add(FindAssembly(parts[1].Trim().Substring("assembly=".Length)));
                }
                assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            }
            foreach (Assembly assembly in assemblies.Where(a => a != null))
            {
                foreach (string clrNamespace in namespaces)
                {
                    type = type ?? assembly.GetType(clrNamespace.Length > 0 ? clrNamespace + "." + name.LocalName : name.LocalName);
                }
            }
            if (type == null)
            {
                throw new XamlParseException(string.Format("Unknown type {0}.", name));
            }
            lock (Types)
            {
                Types[name.ToString()] = type;
            }
            return type;
        }
    }
}
