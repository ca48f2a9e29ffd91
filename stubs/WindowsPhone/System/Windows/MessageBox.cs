// Stands in for Silverlight's System.Windows.MessageBox: records each message (the phone host prints them) and answers OK.
using System.Collections.Generic;

namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>Every message shown, in order ("caption: text" when there is a caption).</summary>
        public static readonly List<string> Shown = new List<string>();

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            lock (Shown)
                Shown.Add(string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
