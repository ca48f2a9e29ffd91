using System;

namespace C1.Phone
{
    /// <summary>
    /// Event data naming the element the event came from.
    /// </summary>
    public class SourcedEventArgs : EventArgs
    {
        public object Source { get; set; }
    }
}
