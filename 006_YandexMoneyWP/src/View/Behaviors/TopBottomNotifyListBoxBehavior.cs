/*
 * Attaches to a TopBottomNotifyListBox and, once it has loaded, binds the VerticalOffset of the
 * first ScrollViewer in its visual tree one-way into a private dependency property. Each change to
 * that property runs a static callback, which searches the tree again and sets the list's IsBottom
 * and IsTop flags from the offset and ScrollableHeight. The Loaded handler removes itself on its
 * first run, so the binding is set once per element, and detaching removes the handler if loading
 * never happened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using Yandex.Money.WP.View.Controls;

namespace Yandex.Money.WP.View.Behaviors
{
    /// <summary>
    /// Добавление событий списка достижения верха или низа
    /// http://stackoverflow.com/questions/5488552/detecting-when-wp7-datatemplate-virtualizing-listbox-scrolls-to-the-top
    /// </summary>
    public class TopBottomNotifyListBoxBehavior : Behavior<TopBottomNotifyListBox>
    {
        private const double Epsilon = 0.0001;

        /// <summary>
        /// Registered on the list box type only to receive the bound scroll offset, so
        /// OnVerticalOffsetChanged runs on every scroll.
        /// </summary>
        private static readonly DependencyProperty VerticalOffsetProperty =
                      DependencyProperty.Register("VerticalOffset",
                      typeof(double),
                      typeof(TopBottomNotifyListBox),
                      new PropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static void OnVerticalOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TopBottomNotifyListBox notifyListBox = obj as TopBottomNotifyListBox;

            if(notifyListBox == null)
                return;

            ScrollViewer scrollViewer = GetAllChildren<ScrollViewer>(notifyListBox).FirstOrDefault();

            // With no items or no ScrollViewer, the flags keep their previous values.
            if(scrollViewer == null || notifyListBox.Items.Count == 0)
                return;

            // The 0.1 floor keeps content that fits without scrolling (offset 0, ScrollableHeight
            // 0) from counting as bottom, and the 1-pixel slack means ScrollableHeight 500 with
            // offset 499.5 already counts as bottom.
            notifyListBox.IsBottom = (scrollViewer.VerticalOffset > 0.1 && scrollViewer.VerticalOffset >= scrollViewer.ScrollableHeight - 1);
            notifyListBox.IsTop = scrollViewer.VerticalOffset <= Epsilon;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Loaded += Loaded;
        }

        private static void Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if(element == null)
                return;

            // Unsubscribing here keeps a second Loaded from binding again.
            element.Loaded -= Loaded;

            ScrollViewer scroll = GetAllChildren<ScrollViewer>(element).FirstOrDefault();

            if(scroll == null)
                return;

            var binding = new Binding
            {
                Source = scroll,
                Path = new PropertyPath("VerticalOffset"),
                Mode = BindingMode.OneWay
            };

            element.SetBinding(VerticalOffsetProperty, binding);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.Loaded -= Loaded;
        }

        public static IEnumerable<T> GetAllChildren<T>(DependencyObject root) where T : UIElement
        {
            // Walks depth-first, yielding a parent before its descendants; because it yields
            // lazily, FirstOrDefault stops at the first match.
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);

                if(child is T)
                    yield return child as T;

                foreach(var elem in GetAllChildren<T>(child))
                {
                    yield return elem;
                }
            }
        }
    }
}
