using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Windows.Threading;

namespace C1.Phone
{
    /// <summary>
    /// Provides access to the context menu for a specified element.
    /// </summary>
    public static class C1ContextMenuService
    {
        /// <summary>
        /// Identifies the <c>ContextMenu</c> attached dependency property to any <see cref="UIElement"/> object.
        /// </summary>
        public static readonly DependencyProperty ContextMenuProperty =
                DependencyProperty.RegisterAttached("ContextMenu",
                                                    typeof(C1ContextMenu),
                                                    typeof(C1ContextMenuService),
                                                    new PropertyMetadata(OnContextMenuPropertyChanged));

        /// <summary>
        /// Gets a C1ContextMenu instance stored in the <see cref="ContextMenuProperty"/> property of an underlying element.
        /// </summary>
        /// <param name="element">The element context menu for which should be returned.</param>
        /// <returns>The value of the ContextMenu attached property on the specified element, or null if no value was found.</returns>
        public static C1ContextMenu GetContextMenu(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (C1ContextMenu)element.GetValue(ContextMenuProperty);
        }

        /// <summary>
        /// Sets the value of the ContextMenu attached property for a specified element.
        /// </summary>
        /// <param name="element">The element to attach the context menu property to.</param>
        /// <param name="value">The C1ContextMenu instance to be applied to the element.</param>
        public static void SetContextMenu(DependencyObject element, C1ContextMenu value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// Runs whenever the attached ContextMenu value changes. The old menu is detached before
        /// the new one is attached, so the element never ends up with two Hold handlers. Setting
        /// the value to null only unregisters.
        /// </summary>
        private static void OnContextMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for a DependencyObject that is not a UIElement, so the property can
            // only be attached to UIElements.
            UIElement element = (UIElement)d;
            C1ContextMenu oldMenu = (C1ContextMenu)e.OldValue;
            C1ContextMenu newMenu = e.NewValue as C1ContextMenu;
            if (oldMenu != null)
            {
                // Unregister the old context menu.
                //
                UnregisterContextMenu(element);
            }

            if (newMenu != null)
            {
                // Register the new context menu.
                //
                RegisterContextMenu(element, newMenu);
            }
        }

        /// <summary>
        /// Subscribes to the element's gesture listener and stores both the menu and the listener
        /// on the element, so the Hold handler and the unregister step can find them later.
        /// </summary>
        private static void RegisterContextMenu(UIElement owner, C1ContextMenu menu)
        {
            C1GestureListener gestureListener = C1GestureService.GetGestureListener(owner);
            // A static method is used as the handler, so one handler serves every element, and the
            // element is read from the sender.
            gestureListener.Hold += new EventHandler<C1GestureEventArgs>(gestureListener_Hold);
            owner.SetValue(ContextMenuObjectProperty, menu);
            // The listener is kept so that UnregisterContextMenu removes the handler from the same
            // listener it was added to.
            owner.SetValue(GestureListenerProperty, gestureListener);
        }

        internal static readonly DependencyProperty ContextMenuObjectProperty =
            DependencyProperty.RegisterAttached("ContextMenuObject",
                                                    typeof(C1ContextMenu),
                                                    typeof(C1ContextMenuService),
                                                    null);
        internal static readonly DependencyProperty GestureListenerProperty =
            DependencyProperty.RegisterAttached("GestureListener",
                                                    typeof(C1GestureListener),
                                                    typeof(C1ContextMenuService),
                                                    null);
        /// <summary>
        /// The sender is the element the listener was taken for, because the listener is fetched
        /// per owner and the owner's attached values are read from it.
        /// </summary>
        private static void gestureListener_Hold(object sender, C1GestureEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // The menu is shown only for an element that has a visual parent and is still in the
            // visual tree. A Hold arriving after the element was removed is ignored.
            if (element != null && VisualTreeHelper.GetParent(element) != null && PlatformIndependent.IsInVisualTree(element))
            {
                C1ContextMenu menu = element.GetValue(ContextMenuObjectProperty) as C1ContextMenu;
                if (menu != null)
                {
                    // If the event args are null, the menu opens at (0,0) relative to the element.
                    Point position = new Point();
                    if (e != null)
                    {
                        position = e.GetPosition(element);
                    }
                    menu.Show(element, position);
                }
            }
        }
        /// <summary>
        /// Does nothing unless a menu was registered through RegisterContextMenu, which is what
        /// sets ContextMenuObjectProperty.
        /// </summary>
        private static void UnregisterContextMenu(UIElement owner)
        {
            if (owner.GetValue(ContextMenuObjectProperty) != null)
            {
                C1GestureListener gestureListener = owner.GetValue(GestureListenerProperty) as C1GestureListener;
                // Removing a new delegate built from the same static method detaches the handler
                // added in RegisterContextMenu, because delegates compare equal by target and
                // method.
                gestureListener.Hold -= new EventHandler<C1GestureEventArgs>(gestureListener_Hold);
            }
        }
    }
}
