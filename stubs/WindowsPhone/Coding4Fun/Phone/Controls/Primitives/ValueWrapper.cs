// Stands in for Coding4Fun.Phone.Controls.Primitives.ValueWrapper<T>: one item of a looping selector, able to make its neighbours.
namespace Coding4Fun.Phone.Controls.Primitives
{
    public abstract class ValueWrapper<T> where T : struct
    {
        protected ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public abstract ValueWrapper<T> CreateNew(T? value);

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
