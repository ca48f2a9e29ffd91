// Stands in for Coding4Fun.Phone.Controls.Primitives.TimeSpanWrapper.
using System;

namespace Coding4Fun.Phone.Controls.Primitives
{
    public class TimeSpanWrapper : ValueWrapper<TimeSpan>
    {
        public TimeSpanWrapper(TimeSpan timeSpan)
            : base(timeSpan)
        {
        }

        public TimeSpan TimeSpan
        {
            get { return Value; }
        }

        public override ValueWrapper<TimeSpan> CreateNew(TimeSpan? value)
        {
            return new TimeSpanWrapper(value.GetValueOrDefault());
        }
    }
}
