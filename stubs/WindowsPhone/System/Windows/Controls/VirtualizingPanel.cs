// Stands in for Silverlight's System.Windows.Controls.VirtualizingPanel: an items host that makes its item containers itself when measured.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public abstract class VirtualizingPanel : Panel
    {
        protected VirtualizingPanel()
        {
            // No layout system here: once in a loaded tree, the host is measured with the size its nearest sized ancestors set.
            Loaded += (s, e) =>
            {
                if (ItemsControl.GetItemsOwner(this) == null)
                    return;
                double width = double.PositiveInfinity, height = double.PositiveInfinity;
                for (var element = this as FrameworkElement; element != null; element = element.Parent as FrameworkElement)
                {
                    if (double.IsInfinity(width) && !double.IsNaN(element.Width))
                        width = element.Width;
                    if (double.IsInfinity(height) && !double.IsNaN(element.Height))
                        height = element.Height;
                }
                Measure(new Size(width, height));
                Arrange(new Rect(0, 0, DesiredSize.Width, DesiredSize.Height));
            };
        }

        public IItemContainerGenerator ItemContainerGenerator
        {
            get
            {
                var owner = ItemsControl.GetItemsOwner(this);
                return owner == null ? null : owner.ItemContainerGenerator;
            }
        }

        protected void AddInternalChild(UIElement child)
        {
            Children.Add(child);
        }
    }
}
