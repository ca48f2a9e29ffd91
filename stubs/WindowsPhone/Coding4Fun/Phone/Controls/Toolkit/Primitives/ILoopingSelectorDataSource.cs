// Stands in for the looping selector's data source interface (Coding4Fun toolkit).
using System;

namespace Coding4Fun.Phone.Controls.Toolkit.Primitives
{
    public interface ILoopingSelectorDataSource
    {
        object SelectedItem { get; set; }

        bool IsEmpty { get; }

        object GetNext(object relativeTo);

        object GetPrevious(object relativeTo);

        event EventHandler SelectionChanged;
    }
}
