// Stands in for Silverlight's System.Windows.Application: the current app, its resources, root visual, unhandled exceptions and packaged resources.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        static Application _current;
        ResourceDictionary _resources;

        public Application()
        {
            _current = this;
            System.Windows.Threading.DispatcherSynchronizationContext.Install();
            Resources = new ResourceDictionary();
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current
        {
            get { return _current; }
        }

        public ResourceDictionary Resources
        {
            get { return _resources; }
            set
            {
                _resources = value;
                if (value != null)
                    value.Fallback = PhoneTheme.Resources;
            }
        }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>A packaged resource: "/Assembly;component/path" or a path in the app (embedded, else a file beside it).</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = OpenResource(uriResource, _current != null ? _current.GetType().Assembly : Assembly.GetEntryAssembly());
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        /// <summary>Raises UnhandledException as the phone does for an exception on the UI thread; true when handled.</summary>
        public static bool RaiseUnhandledException(Exception exception)
        {
            if (Environment.GetEnvironmentVariable("PHONE_TRACE") != null)
                Console.Error.WriteLine("unhandled: " + exception);
            var app = _current;
            var handler = app != null ? app.UnhandledException : null;
            if (handler == null)
                return false;
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            handler(app, args);
            return args.Handled;
        }

        internal static Stream OpenResource(Uri uri, Assembly defaultAssembly)
        {
            string text = uri.OriginalString;
            int query = text.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
                text = text.Substring(0, query);
            text = text.TrimStart('/');
            Assembly assembly = defaultAssembly;
            int component = text.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                string name = text.Substring(0, component);
                text = text.Substring(component + ";component/".Length);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(new AssemblyName(name));
            }
            if (assembly != null)
            {
                string dotted = assembly.GetName().Name + "." + text.Replace('/', '.');
                foreach (var resource in assembly.GetManifestResourceNames())
                {
                    string normal = resource.Replace('\\', '/');
                    if (string.Equals(normal, text, StringComparison.OrdinalIgnoreCase) || string.Equals(resource, dotted, StringComparison.OrdinalIgnoreCase))
                        return assembly.GetManifestResourceStream(resource);
                }
            }
            string file = Path.Combine(AppContext.BaseDirectory, text);
            return File.Exists(file) ? File.OpenRead(file) : null;
        }
    }
}
