/*
 * A ListBox subclass that adds three dependency properties: IsTop (default true), IsBottom
 * (default false) and CurrentItem. Setting CurrentItem to a non-null value forces a synchronous
 * layout pass on the list. The two flags only store values and have no logic attached here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Controls
{
    public class TopBottomNotifyListBox : ListBox
    {
        private static readonly DependencyProperty IsBottomProperty =
            DependencyProperty.Register("IsBottom", typeof(bool), typeof(TopBottomNotifyListBox), new PropertyMetadata(false));
        private static readonly DependencyProperty IsTopProperty =
            DependencyProperty.Register("IsTop", typeof(bool), typeof(TopBottomNotifyListBox), new PropertyMetadata(true));
        /// <summary>
        /// The change callback is passed as the only PropertyMetadata argument, so CurrentItem
        /// defaults to null and OnSetCurrentItem runs on every change of its value.
        /// </summary>
        private static readonly DependencyProperty CurrentItemProperty =
            DependencyProperty.Register("CurrentItem", typeof(object), typeof(TopBottomNotifyListBox), new PropertyMetadata(OnSetCurrentItem));
        
        public bool IsBottom
        {
            get { return (bool) GetValue(IsBottomProperty); }
            set { SetValue(IsBottomProperty, value); }
        }

        public bool IsTop
        {
            get { return (bool) GetValue(IsTopProperty); }
            set { SetValue(IsTopProperty, value); }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        private static void OnSetCurrentItem(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TopBottomNotifyListBox list = obj as TopBottomNotifyListBox;
            if (list == null)
            {
                return;
            }

            // Clearing CurrentItem does nothing; only a non-null new item triggers UpdateLayout.
            if (e.NewValue == null)
            {
                return;
            }

            list.UpdateLayout();
        }
    }
}
