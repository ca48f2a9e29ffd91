// Stands in for Coding4Fun.Phone.Controls.Toolkit.DataSource<T>: the items of a wheel, each made from its neighbour.
using System;
using Coding4Fun.Phone.Controls.Primitives;
using Coding4Fun.Phone.Controls.Toolkit.Primitives;

namespace Coding4Fun.Phone.Controls.Toolkit
{
    public abstract class DataSource<T> : ILoopingSelectorDataSource where T : struct
    {
        private object _selectedItem;

        public event EventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }

        public virtual bool IsEmpty
        {
            get { return false; }
        }

        public object GetNext(object relativeTo)
        {
            return GetRelative((ValueWrapper<T>)relativeTo, 1);
        }

        public object GetPrevious(object relativeTo)
        {
            return GetRelative((ValueWrapper<T>)relativeTo, -1);
        }

        protected abstract T? GetRelativeTo(T relativeDate, int delta);

        private ValueWrapper<T> GetRelative(ValueWrapper<T> relativeTo, int delta)
        {
            T? value = GetRelativeTo(relativeTo.Value, delta);
            return value.HasValue ? relativeTo.CreateNew(value) : null;
        }
    }
}
