using System;

namespace Yandex.Money.WP.ViewModel
{
    /// <summary>
    /// Custom events handler definition
    /// </summary>
    /// <param name="sender">VirtualList</param>
    /// <param name="e">BoundariysChanedEventArgs</param>
    public delegate void BoundaryChangedEventHandler(Object sender, BoundaryChangedEventArgs e);
}
