using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Stubs.Servers;

namespace PhoneHost
{
    /// <summary>
    /// Does the phone's part for the wallet app: points the process at the stand-in server, creates App, raises its
    /// lifetime events, runs the UI queue and passes on the user's input (typing, taps, the back key). The phone host
    /// and the tests drive the app through it.
    /// </summary>
    public sealed class Phone
    {
        const string AppTypeName = "Yandex.Money.WP.App, Yandex.Money.WP";

        readonly TextWriter _output;
        int _messagesShown;
        int _addressesShown;

        /// <summary>
        /// The phone's input commands by their first word; each gets the rest of the line. "type", "tap" and "back" are
        /// here; the app's other jobs add theirs ("deactivate"/"activate", "tile").
        /// </summary>
        public readonly Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        public Phone(TextWriter output)
        {
            _output = output ?? TextWriter.Null;
            _messagesShown = MessageBox.Shown.Count;
            _addressesShown = WebBrowserTask.Shown.Count;
            Commands["type"] = rest =>
            {
                int space = rest.IndexOf(' ');
                Type(space < 0 ? rest : rest.Substring(0, space), space < 0 ? "" : rest.Substring(space + 1));
            };
            Commands["tap"] = Tap;
            Commands["back"] = rest => Back();
            Commands["tile"] = rest => Tile();
        }

        public StandInServer Server { get; private set; }

        public Application App { get; private set; }

        /// <summary>False once the back key has closed the app.</summary>
        public bool IsRunning { get; private set; }

        public PhoneApplicationFrame Frame
        {
            get
            {
                var frame = App == null ? null : App.RootVisual as PhoneApplicationFrame;
                var property = App == null ? null : App.GetType().GetProperty("RootFrame");
                return frame ?? (property == null ? null : property.GetValue(App) as PhoneApplicationFrame);
            }
        }

        /// <summary>The page on screen.</summary>
        public PhoneApplicationPage Page
        {
            get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; }
        }

        /// <summary>Starts the app as the phone does: server and proxy, App, Launching, then the UI queue until it settles.</summary>
        public void Launch()
        {
            CreateApp();
            PhoneApplicationService.Current.RaiseLaunching();
            Pump();
        }

        /// <summary>A new App in this process (at launch, or when the phone brings back an app whose process had ended).</summary>
        public void CreateApp()
        {
            Server = StandInServer.Shared;
            App = (Application)Activator.CreateInstance(System.Type.GetType(AppTypeName, true));
            Frame.Navigated += (sender, e) => _output.WriteLine("-> " + (e.Content == null ? "nothing" : e.Content.GetType().Name) + " (" + e.Uri + ", " + e.NavigationMode + ")");
            IsRunning = true;
        }

        /// <summary>
        /// Runs the UI queue until it settles: nothing queued for a while, no web request in flight and no work running
        /// on the thread pool (the server's answers and the app's background work come back through the queue).
        /// </summary>
        public void Pump()
        {
            Dispatcher.RunPending(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(30), () => HttpActivity.Busy || WorkingThreads() > 0);
        }

        /// <summary>Thread-pool threads running work now (background workers, the crypto library's blocking requests).</summary>
        static int WorkingThreads()
        {
            int max, available, io;
            System.Threading.ThreadPool.GetMaxThreads(out max, out io);
            System.Threading.ThreadPool.GetAvailableThreads(out available, out io);
            return max - available;
        }

        /// <summary>A named element of the page on screen (its own names first, then those of the controls in it).</summary>
        public FrameworkElement Find(string name)
        {
            var page = Page;
            if (page == null)
                return null;
            return page.FindName(name) as FrameworkElement ?? Elements(page).FirstOrDefault(e => e.Name == name);
        }

        public void Type(string name, string text)
        {
            var element = Find(name);
            // A control holding a text box (a sum box, say) takes the text into its first box.
            if (element != null && !(element is TextBox) && !(element is PasswordBox))
                element = Elements(element).FirstOrDefault(e => e is TextBox || e is PasswordBox) ?? element;
            var textBox = element as TextBox;
            var passwordBox = element as PasswordBox;
            if (textBox != null)
            {
                textBox.Focus();
                textBox.Text = text;
            }
            else if (passwordBox != null)
            {
                passwordBox.Focus();
                passwordBox.Password = text;
            }
            else
                throw new ArgumentException("No text or password box " + name + " on the page.");
            Pump();
        }

        /// <summary>A named element's Click (buttons) or Tap, else the app bar's button or menu item with that text.</summary>
        public void Tap(string name)
        {
            var element = Find(name);
            var button = element as ButtonBase;
            if (button != null)
                button.RaiseClick();
            else if (element != null)
                element.RaiseTap();
            else
            {
                var item = AppBarItems().OfType<ApplicationBarMenuItem>().FirstOrDefault(i => string.Equals(i.Text, name, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                    throw new ArgumentException("Nothing named " + name + " on the page, nor in its app bar.");
                item.RaiseClick();
            }
            Pump();
        }

        /// <summary>The back key; on the first page it closes the app.</summary>
        public void Back()
        {
            if (!Frame.RaiseBackKeyPress())
            {
                PhoneApplicationService.Current.RaiseClosing();
                IsRunning = false;
            }
            Pump();
        }

        /// <summary>The phone's scheduler running the live-tile agent; prints how it ended and the back of the app's tile.</summary>
        public void Tile()
        {
            var agent = new Yandex.Money.TileAgent.TileUpdateAgent();
            agent.Invoke(new Microsoft.Phone.Scheduler.ScheduledTask("TileUpdateAgent"));
            Pump();
            var data = ShellTile.ActiveTiles.First().Data;
            _output.WriteLine("tile agent " + (agent.Completed ? "completed" : agent.Aborted ? "aborted" : "still running")
                + "; tile back: " + (data == null ? "(never updated)" : data.BackTitle + " / " + data.BackContent));
        }

        /// <summary>Runs one input line ("type NAME TEXT", "tap NAME", "back", ...) and prints the page after it.</summary>
        public void Run(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            Action<string> action;
            if (!Commands.TryGetValue(command, out action))
            {
                _output.WriteLine("unknown command: " + command + " (known: " + string.Join(", ", Commands.Keys) + ")");
                return;
            }
            try
            {
                action(rest);
            }
            catch (Exception e)
            {
                _output.WriteLine("error: " + e.Message);
            }
            PrintPage();
        }

        public void PrintPage()
        {
            _output.Write(Describe());
        }

        /// <summary>The page on screen: its class, its named elements with their texts, its app bar, then new messages and browser addresses.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            var page = Page;
            if (!IsRunning)
                text.AppendLine("== the app is closed");
            else if (page == null)
                text.AppendLine("== no page");
            else
            {
                text.AppendLine("== " + page.GetType().Name + " (" + page.GetType().FullName + ")");
                foreach (var element in Elements(page).Where(e => !string.IsNullOrEmpty(e.Name)))
                {
                    string value = TextOf(element);
                    text.AppendLine("  " + element.Name + " (" + element.GetType().Name + ")" + (value == null ? "" : ": " + value) + (IsShown(element) ? "" : " [hidden]"));
                }
                var bar = page.ApplicationBar;
                if (bar != null && bar.IsVisible)
                {
                    text.AppendLine("  app bar: " + string.Join(" | ", bar.Buttons.OfType<IApplicationBarMenuItem>().Select(ItemText)));
                    if (bar.MenuItems.Count > 0)
                        text.AppendLine("  app bar menu: " + string.Join(" | ", bar.MenuItems.OfType<IApplicationBarMenuItem>().Select(ItemText)));
                }
            }
            lock (MessageBox.Shown)
            {
                foreach (var message in MessageBox.Shown.Skip(_messagesShown))
                    text.AppendLine("message box: " + message);
                _messagesShown = MessageBox.Shown.Count;
            }
            lock (WebBrowserTask.Shown)
            {
                foreach (var address in WebBrowserTask.Shown.Skip(_addressesShown))
                    text.AppendLine("browser opened: " + address);
                _addressesShown = WebBrowserTask.Shown.Count;
            }
            return text.ToString();
        }

        static string ItemText(IApplicationBarMenuItem item)
        {
            return item.Text + (item.IsEnabled ? "" : " [disabled]");
        }

        IEnumerable<IApplicationBarMenuItem> AppBarItems()
        {
            var bar = Page == null ? null : Page.ApplicationBar;
            if (bar == null || !bar.IsVisible)
                return Enumerable.Empty<IApplicationBarMenuItem>();
            return bar.Buttons.OfType<IApplicationBarMenuItem>().Concat(bar.MenuItems.OfType<IApplicationBarMenuItem>());
        }

        /// <summary>The element and everything under it, parents first.</summary>
        public static IEnumerable<FrameworkElement> Elements(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                var element = child as FrameworkElement;
                if (element != null)
                    yield return element;
                foreach (var descendant in Elements(child))
                    yield return descendant;
            }
        }

        static bool IsShown(FrameworkElement element)
        {
            for (DependencyObject e = element; e != null; e = VisualTreeHelper.GetParent(e))
            {
                var uiElement = e as UIElement;
                if (uiElement != null && uiElement.Visibility == Visibility.Collapsed)
                    return false;
            }
            return true;
        }

        static string TextOf(FrameworkElement element)
        {
            var textBlock = element as TextBlock;
            if (textBlock != null)
                return Quote(textBlock.Text);
            var textBox = element as TextBox;
            if (textBox != null)
                return Quote(textBox.Text);
            var passwordBox = element as PasswordBox;
            if (passwordBox != null)
                return Quote(new string('*', passwordBox.Password.Length));
            var toggle = element as ToggleButton;
            if (toggle != null)
                return (toggle.IsChecked == true ? "[x] " : "[ ] ") + Quote(Convert.ToString(toggle.Content));
            var content = element as ContentControl;
            if (content != null && content.Content != null && !(content.Content is UIElement))
                return Quote(Convert.ToString(content.Content));
            return null;
        }

        static string Quote(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
