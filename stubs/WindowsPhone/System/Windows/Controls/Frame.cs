// Stands in for Silverlight's System.Windows.Controls.Frame: navigates by Uri to the page whose XAML the Uri names, with a back stack of live pages.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        static readonly Dictionary<Assembly, Dictionary<string, Type>> PagesByAssembly = new Dictionary<Assembly, Dictionary<string, Type>>();

        readonly List<JournalEntry> _backStack = new List<JournalEntry>();
        readonly NavigationService _navigationService;

        public Frame()
        {
            _navigationService = new NavigationService(this);
        }

        public Uri CurrentSource { get; private set; }

        public UriMapperBase UriMapper { get; set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        /// <summary>Most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(_backStack).ToArray(); }
        }

        public event NavigatedEventHandler Navigated;

        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Never raised here: a navigation is not stopped once queued.</summary>
        public event NavigationStoppedEventHandler NavigationStopped;

        /// <summary>Queued to the UI thread as on the phone; the page is created when the queue runs.</summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => NavigateNow(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("The back stack is empty.");
            var entry = _backStack[_backStack.Count - 1];
            Dispatcher.BeginInvoke(() => NavigateNow(entry.Source, NavigationMode.Back, entry));
        }

        public JournalEntry RemoveBackEntry()
        {
            if (_backStack.Count == 0)
                return null;
            var entry = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            return entry;
        }

        /// <summary>
        /// The phone putting back the journal of an app whose process had ended (oldest first): the pages are made
        /// again when the user goes back to them.
        /// </summary>
        public void RestoreBackStack(IEnumerable<Uri> sources)
        {
            _backStack.AddRange(sources.Select(source => new JournalEntry(source, null)));
        }

        void NavigateNow(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            if (entry != null && !_backStack.Contains(entry))
                return;
            var old = Content as Page;
            var mappedUri = UriMapper != null ? UriMapper.MapUri(uri) : uri;
            object page;
            if (entry != null && entry.Content != null)
                page = entry.Content;
            else
            {
                try
                {
                    page = Activator.CreateInstance(FindPageType(mappedUri));
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    var failed = new NavigationFailedEventArgs(uri, e);
                    if (NavigationFailed != null)
                        NavigationFailed(this, failed);
                    if (!failed.Handled)
                        throw new InvalidOperationException("Navigation to " + uri.OriginalString + " failed: " + e.Message, e);
                    return;
                }
            }

            var args = new NavigationEventArgs(page, uri, mode, true);
            if (old != null)
            {
                old.RaiseNavigatedFrom(args);
                if (mode == NavigationMode.New)
                    _backStack.Add(new JournalEntry(CurrentSource, old));
            }
            if (entry != null)
                _backStack.Remove(entry);
            var newPage = page as Page;
            if (newPage != null)
                newPage.NavigationService = _navigationService;
            CurrentSource = uri;
            IsLoadedInTree = false;
            Content = page;
            if (Navigated != null)
                Navigated(this, args);
            if (newPage != null)
                newPage.RaiseNavigatedTo(args);
            Dispatcher.BeginInvoke(() =>
            {
                IsLoadedInTree = true;
                var element = Content as FrameworkElement;
                if (element == page && element != null)
                    RaiseLoaded(element);
            });
        }

        /// <summary>The x:Class of the XAML that the Uri's path names, among the app assembly's embedded XAML.</summary>
        static Type FindPageType(Uri uri)
        {
            string path = uri.OriginalString;
            int question = path.IndexOf('?');
            if (question >= 0)
                path = path.Substring(0, question);
            path = path.TrimStart('/');
            Assembly assembly = Application.Current.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                assembly = Assembly.Load(new AssemblyName(path.Substring(0, component)));
                path = path.Substring(component + ";component/".Length);
            }
            Dictionary<string, Type> pages;
            lock (PagesByAssembly)
            {
                if (!PagesByAssembly.TryGetValue(assembly, out pages))
                    PagesByAssembly[assembly] = pages = ReadPages(assembly);
            }
            Type type;
            if (!pages.TryGetValue(path.ToLowerInvariant(), out type))
                throw new InvalidOperationException("No page's XAML is at " + uri.OriginalString);
            return type;
        }

        static Dictionary<string, Type> ReadPages(Assembly assembly)
        {
            var pages = new Dictionary<string, Type>();
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    var root = XDocument.Load(stream).Root;
                    var xClass = root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                    var type = xClass == null ? null : assembly.GetType(xClass.Value);
                    if (type != null)
                        pages[name.Replace('\\', '/').ToLowerInvariant()] = type;
                }
            }
            return pages;
        }
    }
}
