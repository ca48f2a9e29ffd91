/*
 * Pushes a TextBox's Text binding to its source on every text change, by calling UpdateSource from
 * the TextChanged handler.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace Yandex.Money.WP.View.Behaviors
{
    public class UpdateTextBindingOnPropertyChangedBehavior : Behavior<TextBox>
    {
        private BindingExpression _expression;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The expression is captured once at attach time, so the Text binding must already
            // exist when the behavior attaches.
            _expression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            AssociatedObject.TextChanged += OnTextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= OnTextChanged;
            _expression = null;
        }

        private void OnTextChanged(object sender, System.EventArgs args)
        {
            _expression.UpdateSource();
        }
    }
}
