using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Phone
{
    /// <summary>
    /// A menu of <see cref="C1MenuItem"/>s and <see cref="C1Separator"/>s shown in a popup over an element; a tapped item closes it.
    /// </summary>
    public class C1ContextMenu : ItemsControl
    {
        readonly Popup _popup = new Popup();

        public C1ContextMenu()
        {
            DefaultStyleKey = typeof(C1ContextMenu);
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
        }

        /// <summary>
        /// Opens the menu at the position, with the element's data context.
        /// </summary>
        public void Show(UIElement element, Point position)
        {
            var owner = element as FrameworkElement;
            if (owner != null)
                _popup.DataContext = owner.DataContext;
            _popup.HorizontalOffset = position.X;
            _popup.VerticalOffset = position.Y;
            _popup.Child = this;
            _popup.IsOpen = true;
        }

        internal void ChildMenuItemTapped(SourcedEventArgs e)
        {
            _popup.IsOpen = false;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is C1MenuItem || item is C1Separator;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1MenuItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var menuItem = element as C1MenuItem;
            if (menuItem != null)
            {
                if (menuItem != item)
                    menuItem.Header = item;
                menuItem.ParentMenu = this;
            }
        }
    }
}
