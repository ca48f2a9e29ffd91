using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Phone
{
    /// <summary>
    /// Menu entry that shows a header, notifies its parent context menu when tapped, and runs an
    /// optional command. It disables itself while that command cannot execute.
    /// </summary>
    public class C1MenuItem : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header",
                                        typeof(object),
                                        typeof(C1MenuItem),
                                        null);

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate",
                                        typeof(DataTemplate),
                                        typeof(C1MenuItem),
                                        null);

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
                                        typeof(ICommand),
                                        typeof(C1MenuItem),
                                        new PropertyMetadata(OnCommandPropertyChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter",
                                        typeof(object),
                                        typeof(C1MenuItem),
                                        new PropertyMetadata(OnCommandParameterPropertyChanged));

        public C1MenuItem()
        {
            DefaultStyleKey = typeof (C1MenuItem);
        }

        /// <summary>
        /// The parent menu is notified before the command runs, and it is notified even when there
        /// is no command or the command cannot execute.
        /// </summary>
        protected override void OnTap(System.Windows.Input.GestureEventArgs e)
        {
            base.OnTap(e);
            if (ParentMenu != null)
            {
                ParentMenu.ChildMenuItemTapped(new SourcedEventArgs {Source = this});
            }

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return GetValue(HeaderTemplateProperty) as DataTemplate; }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        internal C1ContextMenu ParentMenu { get; set; }

        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuItem = d as C1MenuItem;
            var oldValue = (ICommand) e.OldValue;

            menuItem.OnCommandChanged(oldValue);
        }

        private static void OnCommandParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuItem = d as C1MenuItem;
            object oldValue = e.OldValue;

            menuItem.OnCommandParameterChanged(oldValue);
        }

        private void OnCommandParameterChanged(object oldValue)
        {
            RefreshCommandCanExecute(this, EventArgs.Empty);
        }

        private void OnCommandChanged(ICommand oldValue)
        {
            // Unsubscribing from the previous command means a replaced command no longer toggles
            // IsEnabled on this item.
            if (oldValue != null)
            {
                oldValue.CanExecuteChanged -= RefreshCommandCanExecute;
            }

            if (Command != null)
            {
                Command.CanExecuteChanged += RefreshCommandCanExecute;
            }

            RefreshCommandCanExecute(this, EventArgs.Empty);
        }

        private void RefreshCommandCanExecute(object sender, EventArgs e)
        {
            // An item with no command stays enabled.
            IsEnabled = Command == null || Command.CanExecute(CommandParameter);
        }
    }
}
