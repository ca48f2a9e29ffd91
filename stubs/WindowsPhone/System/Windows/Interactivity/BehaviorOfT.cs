// Stands in for System.Windows.Interactivity.Behavior<T> (Blend SDK): a behavior of an element of type T.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject
        {
            get { return (T)AssociatedObjectBase; }
        }
    }
}
