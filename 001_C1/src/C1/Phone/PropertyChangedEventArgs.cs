using System;

namespace C1.Phone
{
    /// <summary>
    /// Carries the old and the new value of a changed property.
    /// </summary>
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; set; }

        public T NewValue { get; set; }
    }
}
