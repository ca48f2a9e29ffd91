// Stands in for Silverlight's System.Windows.Navigation.JournalEntry: one page of the back stack.
namespace System.Windows.Navigation
{
    public sealed class JournalEntry : DependencyObject
    {
        internal JournalEntry(Uri source, object content)
        {
            Source = source;
            Content = content;
        }

        public Uri Source { get; private set; }

        /// <summary>The page instance kept alive on the back stack, as the phone keeps it.</summary>
        internal object Content { get; private set; }
    }
}
