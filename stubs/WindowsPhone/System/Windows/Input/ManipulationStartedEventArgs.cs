// Stands in for the phone's System.Windows.Input.ManipulationStartedEventArgs.
namespace System.Windows.Input
{
    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}
