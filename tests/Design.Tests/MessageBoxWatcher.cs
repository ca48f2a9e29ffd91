using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Design.Tests
{
    /// <summary>
    /// Plays the user in front of Mono's message boxes: reads each box's text and presses its first button.
    /// Start it on the thread that shows the boxes (their modal loop runs the timer).
    /// </summary>
    public sealed class MessageBoxWatcher : System.IDisposable
    {
        readonly Timer timer = new Timer { Interval = 50 };

        public MessageBoxWatcher()
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    var buttons = form.GetType().GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null || buttons == null)
                        continue;
                    Shown.Add(form.Text + ": " + text.GetValue(form));
                    ((Button[])buttons.GetValue(form))[0].PerformClick();
                    break;
                }
            };
            timer.Start();
        }

        /// <summary>"caption: text" of each box shown.</summary>
        public List<string> Shown { get; } = new List<string>();

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
