/*
 * Records one hotkey. Key presses are caught at the window: modifier keys set flags on
 * HotkeyArguments, and the first other key is stored as the main key until Retry allows capture
 * again. Any change to HotkeyArguments redraws the text block, which shows a watermark while the
 * combination is empty. Enter applies and Escape closes.
 */
using BR.Core;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Reactive.Disposables;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class HotkeyReaderView : Window
    {
        /// <summary>
        /// Maps Avalonia Key names to display labels. Names not listed are shown unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> _aliases = new Dictionary<string, string>
        {
            { "Return", "Enter" },
            { "OemSemicolon", "Oem1" },
            { "OemQuestion", "Oem2" },
            { "OemTilde", "Oem3" },
            { "OemOpenBrackets", "Oem4" },
            { "OemPipe", "Oem5" },
            { "OemCloseBrackets", "Oem6" },
            { "OemQuotes", "Oem7" },
            { "D0", "0" },
            { "D1", "1" },
            { "D2", "2" },
            { "D3", "3" },
            { "D4", "4" },
            { "D5", "5" },
            { "D6", "6" },
            { "D7", "7" },
            { "D8", "8" },
            { "D9", "9" }
        };
        /// <summary>
        /// Result object read after the window closes. Apply sets HasValue on it, and Escape leaves
        /// HasValue untouched.
        /// </summary>
        public HotkeyArguments HotkeyArguments { get; } = new HotkeyArguments();

        public HotkeyReaderView()
        {
            InitializeComponent();

            AddHandler(KeyUpEvent, HandleWindowKeyUp, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // The tunnel route lets the window see each key press before any focused child control
            // does.
            AddHandler(KeyDownEvent, HandleWindowKeyDown, RoutingStrategies.Tunnel);

            // Every property change redraws the text. The call below fills the text once before
            // any change happens.
            HotkeyArguments.WhenAnyPropertyChanged().Subscribe(_ => { UpdateHotkeyTextBlock(); });
            UpdateHotkeyTextBlock();
        }

        /// <summary>
        /// Modifier keys only ever turn flags on, and only Reset clears them. Any other key is
        /// recorded only while _isInput is true.
        /// </summary>
        internal void UpdateHotkeyArguments(Key key, KeyModifiers keyModifiers)
        {
            switch (key)
            {
                case Key.LeftAlt or Key.RightAlt:
                    HotkeyArguments.TypeALT = true;
                    break;
                case Key.LeftCtrl or Key.RightCtrl:
                    HotkeyArguments.TypeCTRL = true;
                    break;
                case Key.LeftShift or Key.RightShift:
                    HotkeyArguments.TypeSHIFT = true;
                    break;
                case Key.System:
                    {
                        // The pattern is an exact equality test, so combined modifiers such as Alt
                        // plus Control set no flag. The checks run Alt, then Control, then Shift.
                        if (keyModifiers is KeyModifiers.Alt)
                        {
                            HotkeyArguments.TypeALT = true;
                            break;
                        }
                        if (keyModifiers is KeyModifiers.Control)
                        {
                            HotkeyArguments.TypeCTRL = true;
                            break;
                        }
                        if (keyModifiers is KeyModifiers.Shift)
                        {
                            HotkeyArguments.TypeSHIFT = true;
                        }
                        break;
                    }
                default:
                    {
                        if (_isInput)
                        {
                            // Keeps the numeric enum value beside the display label. For example,
                            // Key.D5 gives Key "5".
                            HotkeyArguments.InputKey = (int)key;
                            HotkeyArguments.Key = HumanizeText(key.ToString());
                            // Later non-modifier keys are ignored until HandleRetryButtonClick
                            // sets this back to true.
                            _isInput = false;
                        }
                        break;
                    }
            }
        }
        private bool _isInput = true;
        /// <summary>
        /// For example, "OemSemicolon" becomes "Oem1", while "F5" has no alias and is returned as
        /// is.
        /// </summary>
        private static string HumanizeText(string text)
        {
            if (!_aliases.TryGetValue(text, out string value))
            {
                return text;
            }
            return value;
        }
        private void HandleWindowKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.Enter)
            {
                // Enter applies the hotkey instead of being recorded as one.
                HandleApplyButtonClick(this, new());
                e.Handled = true;
            }
            else
            {
                UpdateHotkeyArguments(e.Key, e.KeyModifiers);
                // Marked handled so recorded keys do not reach child controls.
                e.Handled = true;
            }
        }
        private void HandleWindowKeyUp(object? sender, KeyEventArgs e)
        {
            // Only System key releases are marked handled; other key-ups pass through.
            if (e.Key == Key.System)
            {
                e.Handled = true;
            }
        }

        private void HandleApplyButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Set before Close so HasValue is already true when the window closes.
            HotkeyArguments.HasValue = true;
            Close();
        }
        private void HandleRetryButtonClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            HotkeyArguments.Reset();
            // Allows a main key to be captured again after the arguments are cleared.
            _isInput = true;
        }
        private void UpdateHotkeyTextBlock()
        {
            var formattedText = HotkeyArguments.ToString();
            // Empty or whitespace-only text shows the localized waiting watermark.
            hotkeyTextBlock.Text = string.IsNullOrWhiteSpace(formattedText) ? UIElements.HotkeyReaderView_Waiting_Watermark : formattedText;
        }
    }
}
