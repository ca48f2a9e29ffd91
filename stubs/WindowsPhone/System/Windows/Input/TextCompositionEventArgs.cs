// Stands in for Silverlight's System.Windows.Input.TextCompositionEventArgs: the text typed.
namespace System.Windows.Input
{
    public sealed class TextCompositionEventArgs : RoutedEventArgs
    {
        public TextCompositionEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
