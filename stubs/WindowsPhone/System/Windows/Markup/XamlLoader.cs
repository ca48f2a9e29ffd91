// Stands in for the phone's XAML parser behind Application.LoadComponent: builds the element tree from a component's embedded XAML (no layout, no rendering).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal sealed class XamlLoader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces =
        {
            "http://schemas.microsoft.com/winfx/2006/xaml/presentation", "http://schemas.microsoft.com/client/2007"
        };
        static readonly string[] DefaultClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Data",
            "System.Windows.Documents", "System.Windows.Input"
        };
        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        static readonly object Missing = new object();

        readonly object _component;
        readonly Assembly _assembly;
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        readonly DependencyObject _templatedParent;
        readonly List<object> _ancestors;

        XamlLoader(object component, Assembly assembly, DependencyObject templatedParent, IEnumerable<object> ancestors)
        {
            _component = component;
            _assembly = assembly;
            _templatedParent = templatedParent;
            _ancestors = new List<object>(ancestors ?? Enumerable.Empty<object>());
        }

        /// <summary>Loads the XAML that the Uri names (embedded in its assembly) onto the existing component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var assembly = component.GetType().Assembly;
            if (assembly == typeof(XamlLoader).Assembly && Application.Current != null)
                assembly = Application.Current.GetType().Assembly;
            XDocument document;
            using (var stream = Application.OpenResource(resourceLocator, assembly))
            {
                if (stream == null)
                    throw new XamlParseException("No XAML resource " + resourceLocator.OriginalString);
                document = XDocument.Load(stream);
            }
            var loader = new XamlLoader(component, assembly, null, null);
            var element = component as FrameworkElement;
            if (element != null)
                element.NameScope = loader._names;
            loader.Fill(component, document.Root);
        }

        /// <summary>Builds a fresh tree from a template's content (a new name scope; TemplateBinding reads templatedParent).</summary>
        internal object LoadTemplateContent(XElement content, DependencyObject templatedParent)
        {
            var loader = new XamlLoader(_component, _assembly, templatedParent, _ancestors);
            var result = loader.Create(content);
            var element = result as FrameworkElement;
            if (element != null)
                element.NameScope = loader._names;
            return result;
        }

        static void Log(string message)
        {
            if (Environment.GetEnvironmentVariable("PHONE_XAML_TRACE") != null)
                Console.Error.WriteLine("xaml: " + message);
        }

        object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == null)
            {
                Log("unknown element " + element.Name + ", left out");
                return null;
            }
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
                return XamlValues.FromText(element.Value, type);
            object instance;
            try
            {
                instance = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                Log("can't create " + type.FullName);
                return null;
            }
            var template = instance as FrameworkTemplate;
            if (template != null)
            {
                SetAttributes(template, element);
                template.Content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                template.Loader = this;
                return template;
            }
            Fill(instance, element);
            return instance;
        }

        void Fill(object target, XElement element)
        {
            _ancestors.Add(target);
            try
            {
                SetAttributes(target, element);
                foreach (var child in element.Elements())
                {
                    if (child.Name.LocalName.Contains("."))
                        SetPropertyElement(target, child);
                    else
                    {
                        var value = Create(child);
                        if (value != null)
                            AddContent(target, value, child);
                    }
                }
                if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
                    AddContent(target, element.Value.Trim(), element);
            }
            finally
            {
                _ancestors.RemoveAt(_ancestors.Count - 1);
            }
        }

        void SetAttributes(object target, XElement element)
        {
            var name = element.Attribute(XName.Get("Name", XamlNamespace)) ?? element.Attribute("Name");
            if (name != null)
                SetName(target, name.Value);
            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute == name || attribute.Name.NamespaceName == XamlNamespace)
                    continue;
                string ns = attribute.Name.NamespaceName;
                string local = attribute.Name.LocalName;
                if (ns.Length > 0 && !ns.StartsWith("clr-namespace:") && !PresentationNamespaces.Contains(ns))
                    continue;
                try
                {
                    int dot = local.IndexOf('.');
                    if (dot > 0)
                    {
                        var owner = ResolveType(XName.Get(local.Substring(0, dot), ns.Length > 0 ? ns : element.GetDefaultNamespace().NamespaceName));
                        if (owner != null && owner.IsInstanceOfType(target))
                            SetMember(target, local.Substring(dot + 1), attribute.Value, element);
                        else if (owner != null)
                            SetAttached(target, owner, local.Substring(dot + 1), ParseValue(attribute.Value, element));
                        else
                            Log("unknown owner of " + local);
                    }
                    else
                        SetMember(target, local, attribute.Value, element);
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    throw new XamlParseException(element.Name.LocalName + "." + local + "=\"" + attribute.Value + "\": " + e.Message, e);
                }
            }
        }

        void SetName(object target, string name)
        {
            _names[name] = target;
            var element = target as FrameworkElement;
            if (element != null)
                element.Name = name;
        }

        /// <summary>An attribute: an event (handler by name on the component), else a property (unknown ones are left out).</summary>
        void SetMember(object target, string name, string text, XElement element)
        {
            var type = target.GetType();
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                var method = FindMethod(_component.GetType(), text);
                if (method == null)
                {
                    Log("no handler " + text + " on " + _component.GetType().Name);
                    return;
                }
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, method.IsStatic ? null : _component, method));
                return;
            }
            var property = FindProperty(type, name);
            var dp = FindDependencyProperty(type, name);
            Type propertyType = property != null ? property.PropertyType : dp != null ? dp.PropertyType : null;
            if (propertyType == null)
            {
                Log("no property " + type.Name + "." + name);
                return;
            }
            object value;
            if (propertyType == typeof(Type))
                value = ResolveTypeName(text, element);
            else if (propertyType == typeof(DependencyProperty))
                value = ResolveDependencyProperty(text, element);
            else
                value = ParseValue(text, element);
            SetProperty(target, property, dp, value, name);
        }

        void SetProperty(object target, PropertyInfo property, DependencyProperty dp, object value, string name)
        {
            if (value == Missing)
                return;
            var binding = value as Binding;
            var dependencyObject = target as DependencyObject;
            if (binding != null && !(property != null && property.PropertyType == typeof(Binding)))
            {
                if (binding.Mode == 0)
                    binding.Mode = (target is TextBox && name == "Text") || (target is PasswordBox && name == "Password") ? BindingMode.TwoWay : BindingMode.OneWay;
                if (dependencyObject != null && (dp != null || (property != null && property.CanWrite)))
                {
                    new BindingExpression(binding, dependencyObject, dp, dp == null ? property : null, Mentor()).Attach();
                    return;
                }
                Log("binding on " + target.GetType().Name + "." + name + " left out");
                return;
            }
            if (property != null && property.CanWrite)
                property.SetValue(target, XamlValues.ConvertTo(value, property.PropertyType), null);
            else if (dp != null && dependencyObject != null)
                dependencyObject.SetValue(dp, XamlValues.ConvertTo(value, dp.PropertyType));
            else if (property != null)
                AddItems(property.GetValue(target, null), new[] { value }, null);
        }

        void SetAttached(object target, Type owner, string name, object value)
        {
            if (value == Missing)
                return;
            var dp = FindDependencyProperty(owner, name);
            var binding = value as Binding;
            if (binding != null && dp != null && target is DependencyObject)
            {
                if (binding.Mode == 0)
                    binding.Mode = BindingMode.OneWay;
                new BindingExpression(binding, (DependencyObject)target, dp, null, Mentor()).Attach();
                return;
            }
            var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(target));
            if (setter != null)
                setter.Invoke(null, new[] { target, XamlValues.ConvertTo(value, setter.GetParameters()[1].ParameterType) });
            else if (dp != null && target is DependencyObject)
                ((DependencyObject)target).SetValue(dp, XamlValues.ConvertTo(value, dp.PropertyType));
            else
                Log("no attached property " + owner.Name + "." + name);
        }

        /// <summary>A property element (Grid.RowDefinitions, Page.ApplicationBar, SystemTray.ProgressIndicator...).</summary>
        void SetPropertyElement(object target, XElement element)
        {
            string local = element.Name.LocalName;
            int dot = local.IndexOf('.');
            var owner = ResolveType(XName.Get(local.Substring(0, dot), element.Name.NamespaceName));
            string name = local.Substring(dot + 1);
            var values = new List<object>();
            var keys = new List<XElement>();
            _ancestors.Add(target);
            try
            {
                foreach (var child in element.Elements())
                {
                    var value = Create(child);
                    if (value != null)
                    {
                        values.Add(value);
                        keys.Add(child);
                    }
                }
            }
            finally
            {
                _ancestors.RemoveAt(_ancestors.Count - 1);
            }
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
                values.Add(element.Value.Trim());
            if (owner == null)
            {
                Log("unknown owner of " + local);
                return;
            }
            if (owner.IsInstanceOfType(target))
            {
                var property = FindProperty(target.GetType(), name);
                var dp = FindDependencyProperty(target.GetType(), name);
                if (property == null && dp == null)
                {
                    Log("no property " + local);
                    return;
                }
                var propertyType = property != null ? property.PropertyType : dp.PropertyType;
                if (values.Count == 1 && propertyType.IsInstanceOfType(values[0]) || values.Count == 1 && values[0] is string)
                    SetProperty(target, property, dp, values[0], name);
                else
                {
                    object collection = property != null ? property.GetValue(target, null) : ((DependencyObject)target).GetValue(dp);
                    AddItems(collection, values, keys);
                }
                return;
            }
            var getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (getter != null && !(values.Count == 1 && getter.ReturnType.IsInstanceOfType(values[0])))
            {
                object collection = getter.Invoke(null, new[] { target });
                if (collection != null)
                {
                    AddItems(collection, values, keys);
                    return;
                }
            }
            foreach (var value in values)
                SetAttached(target, owner, name, value);
        }

        void AddItems(object collection, IList<object> values, IList<XElement> elements)
        {
            if (collection == null)
            {
                Log("no collection to add to");
                return;
            }
            for (int i = 0; i < values.Count; i++)
                AddContent(collection, values[i], elements != null ? elements[i] : null);
        }

        /// <summary>A child element: into a dictionary by key, a list, or the type's content property.</summary>
        void AddContent(object target, object value, XElement element)
        {
            var dictionary = target as ResourceDictionary;
            if (dictionary != null)
            {
                var key = element == null ? null : (object)(element.Attribute(XName.Get("Key", XamlNamespace)) ?? element.Attribute(XName.Get("Name", XamlNamespace)))?.Value;
                if (key == null && value is Style)
                    key = ((Style)value).TargetType;
                if (key != null)
                    dictionary[key] = value;
                return;
            }
            var contentName = target.GetType().GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().Select(a => a.Name).FirstOrDefault();
            if (contentName != null)
            {
                var property = FindProperty(target.GetType(), contentName);
                var dp = FindDependencyProperty(target.GetType(), contentName);
                var propertyType = property != null ? property.PropertyType : dp != null ? dp.PropertyType : null;
                if (propertyType != null && (propertyType.IsInstanceOfType(value) || value is string && !typeof(IEnumerable).IsAssignableFrom(propertyType) || propertyType == typeof(string)))
                    SetProperty(target, property, dp, value, contentName);
                else if (propertyType != null)
                    AddContent(property != null ? property.GetValue(target, null) : ((DependencyObject)target).GetValue(dp), value, element);
                return;
            }
            var list = target as IList;
            if (list != null)
            {
                list.Add(value);
                return;
            }
            var add = target.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add != null)
                add.Invoke(target, new[] { value });
            else
                Log("nowhere to put " + value.GetType().Name + " in " + target.GetType().Name);
        }

        FrameworkElement Mentor()
        {
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                var element = _ancestors[i] as FrameworkElement;
                if (element != null)
                    return element;
            }
            return _templatedParent as FrameworkElement;
        }

        /// <summary>Attribute text: a markup extension ({Binding}, {StaticResource}, {TemplateBinding}, {x:Null}) or plain text.</summary>
        object ParseValue(string text, XElement element)
        {
            if (text.StartsWith("{}"))
                return text.Substring(2);
            if (!text.StartsWith("{") || !text.EndsWith("}"))
                return text;
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new[] { ' ', ',' });
            string kind = space < 0 ? body : body.Substring(0, space);
            var args = SplitArguments(space < 0 ? "" : body.Substring(space + 1));
            switch (kind)
            {
                case "Binding":
                    return ParseBinding(args, element);
                case "StaticResource":
                    return FindResource(args.Count > 0 ? args[0].Value : "");
                case "TemplateBinding":
                    if (_templatedParent == null || args.Count == 0)
                        return Missing;
                    return new Binding(args[0].Value) { Source = _templatedParent, Mode = BindingMode.OneWay };
                case "x:Null":
                    return null;
                default:
                    Log("markup " + text + " left out");
                    return Missing;
            }
        }

        Binding ParseBinding(List<KeyValuePair<string, string>> args, XElement element)
        {
            var binding = new Binding();
            binding.Mode = 0;
            foreach (var arg in args)
            {
                string value = arg.Value;
                switch (arg.Key ?? "Path")
                {
                    case "Path":
                        binding.Path = new PropertyPath(value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value, true);
                        break;
                    case "Converter":
                        binding.Converter = ParseValue(value, element) as IValueConverter;
                        break;
                    case "ConverterParameter":
                        var parameter = ParseValue(value, element);
                        binding.ConverterParameter = parameter == Missing ? null : parameter;
                        break;
                    case "Source":
                        var source = ParseValue(value, element);
                        binding.Source = source == Missing ? null : source;
                        break;
                }
            }
            return binding;
        }

        static List<KeyValuePair<string, string>> SplitArguments(string text)
        {
            var result = new List<KeyValuePair<string, string>>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text + ",")
            {
                if (c == '\'' )
                    quoted = !quoted;
                else if (c == '{' && !quoted)
                    depth++;
                else if (c == '}' && !quoted)
                    depth--;
                if (c == ',' && depth == 0 && !quoted)
                {
                    string part = current.ToString().Trim();
                    current.Clear();
                    if (part.Length == 0)
                        continue;
                    int equals = part.IndexOf('=');
                    int brace = part.IndexOf('{');
                    if (equals > 0 && (brace < 0 || equals < brace))
                        result.Add(new KeyValuePair<string, string>(part.Substring(0, equals).Trim(), part.Substring(equals + 1).Trim().Trim('\'')));
                    else
                        result.Add(new KeyValuePair<string, string>(null, part.Trim('\'')));
                    continue;
                }
                current.Append(c);
            }
            return result;
        }

        /// <summary>A resource from the elements being built (innermost first), then the application's; Missing when absent.</summary>
        object FindResource(string key)
        {
            object value;
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                var dictionary = _ancestors[i] as ResourceDictionary;
                if (dictionary == null && _ancestors[i] is FrameworkElement)
                    dictionary = ((FrameworkElement)_ancestors[i]).Resources;
                if (dictionary == null && _ancestors[i] is Application)
                    dictionary = ((Application)_ancestors[i]).Resources;
                if (dictionary != null && dictionary.TryFind(key, out value))
                    return value;
            }
            var app = Application.Current;
            if (app != null && app.Resources != null && app.Resources.TryFind(key, out value))
                return value;
            Log("no resource " + key);
            return Missing;
        }

        Type ResolveTypeName(string text, XElement element)
        {
            int colon = text.IndexOf(':');
            XNamespace ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(text.Substring(0, colon));
            return ResolveType(XName.Get(text.Substring(colon + 1), ns == null ? "" : ns.NamespaceName));
        }

        /// <summary>A Setter's Property: "Name" on the enclosing style's target type, or "Owner.Name".</summary>
        DependencyProperty ResolveDependencyProperty(string text, XElement element)
        {
            int dot = text.LastIndexOf('.');
            Type owner = null;
            if (dot > 0)
                owner = ResolveTypeName(text.Substring(0, dot), element);
            else
            {
                var style = _ancestors.OfType<Style>().LastOrDefault();
                owner = style != null ? style.TargetType : null;
            }
            return owner == null ? null : FindDependencyProperty(owner, text.Substring(dot + 1));
        }

        Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            string key = ns + "|" + name.LocalName + "|" + _assembly.FullName;
            Type type;
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(key, out type))
                    return type;
            }
            if (PresentationNamespaces.Contains(ns))
                type = DefaultClrNamespaces.Select(n => FindType(n + "." + name.LocalName, null)).FirstOrDefault(t => t != null);
            else if (ns == XamlNamespace)
                type = Type.GetType("System." + name.LocalName);
            else if (ns.StartsWith("clr-namespace:"))
            {
                string clr = ns.Substring("clr-namespace:".Length);
                string assemblyName = null;
                int semicolon = clr.IndexOf(';');
                if (semicolon >= 0)
                {
                    assemblyName = clr.Substring(semicolon + 1).Replace("assembly=", "").Trim();
                    clr = clr.Substring(0, semicolon);
                }
                type = FindType(clr + "." + name.LocalName, assemblyName);
            }
            lock (TypeCache)
                TypeCache[key] = type;
            return type;
        }

        Type FindType(string fullName, string assemblyName)
        {
            var type = _assembly.GetType(fullName) ?? typeof(XamlLoader).Assembly.GetType(fullName);
            if (type != null)
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName);
                if (type != null)
                    return type;
            }
            foreach (var reference in _assembly.GetReferencedAssemblies())
            {
                try
                {
                    type = Assembly.Load(reference).GetType(fullName);
                }
                catch (Exception)
                {
                }
                if (type != null)
                    return type;
            }
            return null;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
                if (method != null)
                    return method;
            }
            return null;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (property != null)
                    return property;
            }
            return null;
        }

        static DependencyProperty FindDependencyProperty(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name + "Property", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(DependencyProperty))
                    return (DependencyProperty)field.GetValue(null);
            }
            return null;
        }
    }
}
