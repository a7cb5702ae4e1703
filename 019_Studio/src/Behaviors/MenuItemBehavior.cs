/*
 * Attached properties that make a menu item a toggle. Setting IsCheckable to true puts a check box
 * in the item's icon, bound to IsChecked, and subscribes HandleChecked to the item's Click, so
 * each click flips IsChecked. Setting IsCheckable to false clears the icon and unsubscribes. Both
 * properties bind two-way by default, so a bound view model sees the flipped value.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Utilities;

namespace Studio.Behaviors
{
    public class MenuItemBehavior : AvaloniaObject
    {
        public static readonly AttachedProperty<bool> IsCheckableProperty =
                AvaloniaProperty.RegisterAttached<MenuItemBehavior, MenuItem, bool>(
                    "IsCheckable", defaultBindingMode: BindingMode.TwoWay);

        public static readonly AttachedProperty<bool?> IsCheckedProperty =
                AvaloniaProperty.RegisterAttached<MenuItemBehavior, MenuItem, bool?>(
                    "IsChecked", defaultBindingMode: BindingMode.TwoWay);

        static MenuItemBehavior()
        {
            // The change hook is set up once, when the type is first used; an unset new value
            // arrives as false, which takes the unchecking path.
            IsCheckableProperty.Changed.Subscribe(x => HandleIsCheckableChanged(x.Sender, x.NewValue.GetValueOrDefault()));
        }

        public static void SetIsCheckable(AvaloniaObject element, object parameter)
            => element.SetValue(IsCheckableProperty, parameter);

        public static object GetIsCheckable(AvaloniaObject element)
            => element.GetValue(IsCheckableProperty);

        public static void SetIsChecked(AvaloniaObject element, object parameter)
            => element.SetValue(IsCheckedProperty, parameter);

        public static object GetIsChecked(AvaloniaObject element)
            => element.GetValue(IsCheckedProperty);

        private static void HandleIsCheckableChanged(AvaloniaObject sender, bool isCheckable)
        {
            if (sender is MenuItem menuItem)
            {
                //If we're now checkable, add check box to the icon
                if (isCheckable)
                {
                    // The indexer binding ties the check box's IsChecked to the item's attached
                    // IsChecked, so the box shows whatever HandleChecked writes.
                    menuItem.Icon = new CheckBox { [!CheckBox.IsCheckedProperty] = menuItem[!IsCheckedProperty] };

                    WeakEventHandlerManager.Subscribe<MenuItem, global::Avalonia.Interactivity.RoutedEventArgs, MenuItemBehavior>(
                         menuItem,
                         nameof(MenuItem.Click),
                         HandleChecked);
                }
                else
                {
                    menuItem.Icon = null;

                    //No harm removing these non existent handlers as it's a weak event subscription.
                    WeakEventHandlerManager.Unsubscribe<global::Avalonia.Interactivity.RoutedEventArgs, MenuItemBehavior>(
                        menuItem,
                        nameof(MenuItem.Click),
                        HandleChecked);
                }
            }
        }

        internal static void HandleChecked(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                // Anything other than a true bool counts as unchecked: null or false gives false,
                // so a click sets true, while true gives false.
                var isChecked = GetIsChecked(menuItem) is bool isBool && isBool;
                SetIsChecked(menuItem, !isChecked);
            }
        }
    }
}
