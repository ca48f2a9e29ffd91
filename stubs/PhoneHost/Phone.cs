// Stands in for the phone itself (the phone host): launches the wallet app, raises its lifetime events, runs the UI queue, passes on the user's input and prints the page shown.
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
    public sealed partial class Phone
    {
        const string AppTypeName = "Yandex.Money.WP.App, Yandex.Money.WP";

        readonly TextWriter _output;
        int _messagesShown;
        int _addressesShown;

        /// <summary>
        /// The phone's input commands by their first word; each gets the rest of the line. "type", "tap" and "back" are
        /// here, with "hold LIST N" (an item's context menu), "scroll LIST top|bottom" and "photo FILE" (the picture the photo chooser picks);
        /// the app's other jobs add theirs ("deactivate"/"activate", "tile").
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
            Commands["hold"] = Hold;
            Commands["scroll"] = Scroll;
            Commands["photo"] = file => PhotoChooserTask.PictureToChoose = file;
            Commands["tile"] = rest => Tile();
            Commands["deactivate"] = rest => Deactivate();
            Commands["activate"] = rest => Activate();
            // "key NAME KEY": a key pressed in the named element (Enter in a search box, say).
            Commands["key"] = rest => { var element = Find(rest.Split(' ')[0]); element.RaiseKeyDown((System.Windows.Input.Key)Enum.Parse(typeof(System.Windows.Input.Key), rest.Split(' ')[1], true)); Pump(); };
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

        /// <summary>
        /// Starts the app as the phone does, in a new process: no container or message registration of an earlier App in
        /// this process is left; then server and proxy, App, Launching, and the UI queue until it settles.
        /// </summary>
        public void Launch()
        {
            typeof(Yandex.Ioc.IocSingleton<Yandex.Money.WP.Ioc.MoneyIocInitializer>).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GalaSoft.MvvmLight.Messaging.Messenger.Reset();
            CreateApp();
            PhoneApplicationService.Current.RaiseLaunching();
            Pump();
        }

        /// <summary>A new App in this process (at launch, or when the phone brings back an app whose process had ended).</summary>
        public void CreateApp()
        {
            // The local database's rows that the last process kept in memory are gone; what it submitted is in its files.
            var databases = (System.Collections.IDictionary)typeof(System.Data.Linq.DataContext).GetField("Databases", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (databases)
                databases.Clear();
            Server = StandInServer.Shared;
            // The app runs in its install folder, where relative paths resolve as on the phone (the about page reads its manifest so).
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            App = (Application)Activator.CreateInstance(System.Type.GetType(AppTypeName, true));
            Frame.Navigated += (sender, e) => _output.WriteLine("-> " + (e.Content == null ? "nothing" : e.Content.GetType().Name) + " (" + e.Uri + ", " + e.NavigationMode + ")");
            IsRunning = true;
        }

        /// <summary>
        /// Runs the UI queue until it settles: nothing queued for a while, no background operation of the app pending, no
        /// web request in flight and the process no longer busy (their answers come back through the queue).
        /// </summary>
        public void Pump()
        {
            var cpu = Environment.CpuUsage.TotalTime;
            var clock = DateTime.UtcNow;
            Dispatcher.RunPending(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(30), () =>
            {
                // Still working: a web request in flight, or the process busy on its processors (the app's background
                // work, the crypto library's requests, the server answering) for a good part of the last while.
                var nowCpu = Environment.CpuUsage.TotalTime;
                var now = DateTime.UtcNow;
                bool working = (nowCpu - cpu).TotalMilliseconds > 0.2 * (now - clock).TotalMilliseconds;
                cpu = nowCpu;
                clock = now;
                return HttpActivity.Busy || working;
            });
        }

        /// <summary>A named element of the page on screen (its own names first, then those of the controls in it).</summary>
        public FrameworkElement Find(string name)
        {
            var page = Page;
            if (page == null)
                return null;
            return page.FindName(name) as FrameworkElement ?? Elements(page).FirstOrDefault(e => e.Name == name)
                ?? Elements(page).Select(e => e.FindName(name) as FrameworkElement).FirstOrDefault(e => e != null);
        }

        /// <summary>"NAME N": item N of the list NAME, selected as a finger on it selects it; else null.</summary>
        Selector SelectItem(string nameAndIndex)
        {
            int space = nameAndIndex.LastIndexOf(' '), index;
            var list = space < 0 ? null : Find(nameAndIndex.Substring(0, space)) as Selector;
            if (list == null || !int.TryParse(nameAndIndex.Substring(space + 1), out index))
                return null;
            list.SelectedItem = list.Items[index];
            return list;
        }

        /// <summary>"scroll LIST top|bottom": the list's scroll viewer moved to its top or its end (no layout here: any offset past 0 is the end).</summary>
        public void Scroll(string nameAndEdge)
        {
            int space = nameAndEdge.LastIndexOf(' ');
            var list = space < 0 ? null : Find(nameAndEdge.Substring(0, space));
            var viewer = list == null ? null : Elements(list).OfType<ScrollViewer>().FirstOrDefault();
            if (viewer == null)
                throw new ArgumentException("No scrolling list: " + nameAndEdge);
            viewer.ScrollToVerticalOffset(nameAndEdge.EndsWith("top") ? 0 : Math.Max(viewer.ScrollableHeight, 1));
            Pump();
        }

        /// <summary>"hold LIST N": the list's context menu opened on item N (the menu's items then take "tap").</summary>
        public void Hold(string nameAndIndex)
        {
            var list = SelectItem(nameAndIndex);
            var menu = list == null ? null : ContextMenuService.GetContextMenu(list);
            if (menu == null)
                throw new ArgumentException("No list item with a context menu: " + nameAndIndex);
            menu.DataContext = list.SelectedItem;
            _output.WriteLine("context menu: " + string.Join(" | ", menu.Items.OfType<MenuItem>().Select(i => i.Name + " \"" + i.Header + "\"")));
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
            var element = Find(name) ?? SelectItem(name);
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
                    var list = element as ItemsControl;
                    if (list != null)
                        for (int i = 0; i < list.Items.Count; i++)
                            if (!(list.Items[i] is UIElement))
                                text.AppendLine("    [" + i + "] " + ItemText(list.Items[i]));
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

        /// <summary>A list item's own text, else its non-empty text properties and the names of its true flags.</summary>
        static string ItemText(object item)
        {
            string text = Convert.ToString(item);
            if (text != item.GetType().ToString())
                return text;
            var properties = item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToList();
            return string.Join(" | ", properties.Where(p => p.PropertyType == typeof(string)).Select(p => p.GetValue(item) as string).Where(v => !string.IsNullOrEmpty(v))
                .Concat(properties.Where(p => p.PropertyType == typeof(bool) && (bool)p.GetValue(item)).Select(p => p.Name)));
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
            var image = element as Image;
            return image == null || image.Source == null ? null : PictureFile(image.Source);
        }

        /// <summary>The picture's bytes (a bitmap's or a downloaded GIF's) written to a file in the temp folder, named by its content; that file's path, or null when it holds none.</summary>
        static string PictureFile(ImageSource source)
        {
            var property = source.GetType().GetProperty("Bytes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            var bytes = property == null ? null : property.GetValue(source) as byte[];
            if (bytes == null || bytes.Length == 0)
                return null;
            string file = Path.Combine(Path.GetTempPath(), "phone-picture-" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(bytes), 0, 8)
                + (bytes[0] == 0xFF ? ".jpg" : bytes[0] == 0x89 ? ".png" : ".gif"));
            File.WriteAllBytes(file, bytes);
            return file;
        }

        static string Quote(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
