/*
 * A button that edits a [Flags] enum through a flyout of checkable menu items. Setting
 * ChoicesSource rebuilds the items, one per nonzero member, and resets EnumValue to the zero
 * value. Each EnumValue change updates every item's checked state and rebuilds ButtonContent,
 * which is copied into Content. Clicking an item sets or clears its bits and assigns EnumValue
 * again, so checks and text refresh through the same path. All values pass through
 * Convert.ToInt32, so members must fit in an int.
 */
using System;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Studio.Behaviors;

namespace Studio.Controls
{
    public class FlagsEnumButton : Button
    {
        public static readonly DirectProperty<FlagsEnumButton, Type> ChoicesSourceProperty
            = AvaloniaProperty.RegisterDirect<FlagsEnumButton, Type>(
                nameof(ChoicesSource),
                o => o.ChoicesSource,
                (o, v) => o.ChoicesSource = v,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// It binds two-way by default, so flags toggled in the flyout flow back to the bound
        /// source.
        /// </summary>
        public static readonly DirectProperty<FlagsEnumButton, Enum> EnumValueProperty
            = AvaloniaProperty.RegisterDirect<FlagsEnumButton, Enum>(
                nameof(EnumValue),
                o => o.EnumValue,
                (o, v) => o.EnumValue = v,
                defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);
        
        /// <summary>
        /// Read-only from outside, because it is only ever computed from EnumValue.
        /// </summary>
        public static readonly DirectProperty<FlagsEnumButton, string> ButtonContentProperty
            = AvaloniaProperty.RegisterDirect<FlagsEnumButton, string>(
                nameof(ButtonContent),
                o => o.ButtonContent);

        /// <summary>
        /// Places one selected flag name per line, for example "Read," then "Write" on the next
        /// line.
        /// </summary>
        private static readonly string _enumFlagNameSeparator = "," + Environment.NewLine;

        private readonly MenuFlyout _menuFlyout;
        private string _buttonContent;
        private Type _choicesSource;
        private Enum _enumValue;

        public FlagsEnumButton()
        {
            _menuFlyout = new()
            {
                Placement = PlacementMode.LeftEdgeAlignedTop,
            };
            
            Flyout = _menuFlyout;
        }

        public Type ChoicesSource
        {
            get => _choicesSource;
            set => SetAndRaise(ChoicesSourceProperty, ref _choicesSource, value);
        }

        public Enum EnumValue
        {
            get => _enumValue;
            set => SetAndRaise(EnumValueProperty, ref _enumValue, value);
        }

        public string ButtonContent
        {
            get => _buttonContent;
            private set => SetAndRaise(ButtonContentProperty, ref _buttonContent, value);
        }

        /// <summary>
        /// Reuses the Button style instead of looking for one keyed to this type.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(Button);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == ChoicesSourceProperty)
            {
                var newChoicesSource = (Type)change.NewValue;
                
                // cleanup current MenuItems
                foreach (var mi in _menuFlyout.Items.OfType<MenuItem>())
                {
                    // remove checkable part
                    MenuItemBehavior.SetIsCheckable(mi, false);
                    
                    // cleanup assigned handler for Click event
                    Avalonia.Utilities.WeakEventHandlerManager.Unsubscribe<Avalonia.Interactivity.RoutedEventArgs, FlagsEnumButton>(mi, "Click", MenuItem_Click);
                }
                
                _menuFlyout.Items.Clear();

                if (newChoicesSource is not null)
                {
                    // The old items are already cleared when this throws, so the flyout stays
                    // empty.
                    if (!newChoicesSource.IsEnum || newChoicesSource.GetCustomAttribute<FlagsAttribute>() is null)
                    {
                        throw new InvalidOperationException($"Type '{newChoicesSource.Name}' is not an enum with the [Flags] attribute.");
                    }

                    foreach (Enum enumValue in Enum.GetValues(newChoicesSource))
                    {
                        if (Convert.ToInt32(enumValue) == 0)
                        {
                            // ignore 0-value; probably 'None'-value of flag enums
                            continue;
                        }
                        
                        // StaysOpenOnClick lets several flags be toggled in one opening. Tag holds
                        // the member value that both the click handler and the check sync read
                        // back.
                        var menuItem = new MenuItem
                        {
                            Header = enumValue.ToString(),
                            StaysOpenOnClick = true,
                            Tag = enumValue,
                        };
                        
                        // make item checkable
                        MenuItemBehavior.SetIsCheckable(menuItem, true);
                        
                        // handle user actions
                        Avalonia.Utilities.WeakEventHandlerManager.Subscribe<MenuItem, Avalonia.Interactivity.RoutedEventArgs, FlagsEnumButton>(menuItem, "Click", MenuItem_Click);
                        
                        _menuFlyout.Items.Add(menuItem);
                    }

                    // Assigning zero runs the EnumValue branch below, which unchecks all items and
                    // sets the text.
                    EnumValue = (Enum)Enum.ToObject(newChoicesSource, 0);
                }
                else
                {
                    EnumValue = null;
                }
                
                return;
            }

            if (change.Property == EnumValueProperty)
            {
                var newValue = (Enum)change.NewValue;
                // Convert.ToInt32 turns null into 0, so a null value unchecks every item.
                var newValueInt = Convert.ToInt32(newValue);
                
                // sync UI selected-state
                foreach (var mi in _menuFlyout.Items.OfType<MenuItem>())
                {
                    var flagInt = Convert.ToInt32(mi.Tag);
                    // An item is checked only when all of its bits are set. For example, value
                    // 0b0110 checks a 0b0010 item but not a combined 0b0011 item.
                    MenuItemBehavior.SetIsChecked(mi, parameter: (newValueInt & flagInt) == flagInt);
                }
                
                // sync button-content
                if (newValue is not null && newValueInt != 0 && ChoicesSource is not null)
                {
                    // Lists every nonzero member contained in the value, combined members
                    // included, in Enum.GetValues order.
                    var tmp = Enum.GetValues(ChoicesSource)
                    .Cast<Enum>()
                    .Where(flag => Convert.ToInt32(flag) != 0 && newValue.HasFlag(flag));
                    
                    ButtonContent = string.Join(_enumFlagNameSeparator, tmp);
                }
                else
                {
                    // A zero value shows the zero member's name. "None" is shown only when there
                    // is no ChoicesSource.
                    ButtonContent = ChoicesSource is not null ? Enum.ToObject(ChoicesSource, 0).ToString() : "None";
                }
                
                return;
            }

            if (change.Property == ButtonContentProperty)
            {
                Content = (string)change.NewValue;
            }
        }

        private void MenuItem_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                var flags = Convert.ToInt32(EnumValue);
                var clickedValueFlag = Convert.ToInt32(menuItem.Tag);

                int newFlags;
                
                // The item's checked state decides the update. Checked ORs its bits in, unchecked
                // masks them out, so flags 0b0101 with an unchecked 0b0100 item give 0b0001.
                if (MenuItemBehavior.GetIsChecked(menuItem) is bool value && value)
                {
                    newFlags = flags | clickedValueFlag;
                }
                else
                {
                    newFlags = flags & ~clickedValueFlag;
                }
                
                // The integer is converted back to the ChoicesSource enum type, so EnumValue stays
                // a member of that enum.
                var result = (Enum)Enum.ToObject(ChoicesSource, newFlags);

                EnumValue = result;
            }
        }
    }
}
