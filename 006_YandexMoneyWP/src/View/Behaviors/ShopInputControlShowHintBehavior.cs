/*
 * A behavior attached to a ShopInputControl that shows the control's HintText while the pointer is
 * over the control and collapses it when the pointer leaves. Handlers are added on attach and
 * removed on detach. The handlers are static and act on the sender, so one method pair serves
 * every control.
 */
using System.Windows;
using Yandex.Money.WP.View.Controls;
using System.Windows.Interactivity;

namespace Yandex.Money.WP.View.Behaviors
{
    public class ShopInputControlShowHintBehavior : Behavior<ShopInputControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.MouseLeave += OnMouseLeave;
        }

        /// <summary>
        /// Removing the same static handlers here keeps the control from firing into a detached
        /// behavior.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        /// <summary>
        /// Any sender that is not a ShopInputControl is ignored.
        /// </summary>
        static void OnMouseLeave(object sender, System.EventArgs args)
        {
            var control = sender as ShopInputControl;
            if (control == null)
            {
                return;
            }

            control.HintText.Visibility = Visibility.Collapsed;
        }

        static void OnMouseEnter(object sender, System.EventArgs args)
        {
            var control = sender as ShopInputControl;
            if (control == null)
            {
                return;
            }

            control.HintText.Visibility = Visibility.Visible;
        }
    }
}
