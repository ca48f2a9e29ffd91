// Stands in for Silverlight's System.Windows.Input.KeyEventArgs.
namespace System.Windows.Input
{
    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }
}
