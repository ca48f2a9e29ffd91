// Stands in for Silverlight's System.Windows.Controls.ItemsPresenter: the place in an ItemsControl's template that holds its items host.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public sealed class ItemsPresenter : FrameworkElement
    {
        Panel _host;

        internal void SetHost(Panel host)
        {
            if (_host != null)
                SetParent(_host, null);
            _host = host;
            SetParent(host, this);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                if (_host != null)
                    yield return _host;
            }
        }
    }
}
