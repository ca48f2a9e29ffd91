// Stands in for Silverlight's System.Windows.Controls.Primitives.ButtonBase: Click and Command.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null)
                handler(this, new RoutedEventArgs { OriginalSource = this });
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }

        /// <summary>The phone's tap on the button (the phone host calls it): Click and Command, when enabled.</summary>
        public void RaiseClick()
        {
            if (IsEnabled)
                OnClick();
        }
    }
}
