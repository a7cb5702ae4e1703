// Stand-in for the MessageBox.Avalonia package (not served by any registry): the standard box, built in code.
// Each button is named after its ButtonResult ("Ok", "Yes", "No", "Cancel") and the message is named "Text",
// so tests can find them with FindControl or by walking the logical tree.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia;

internal sealed class MessageBoxStandard(
    string title,
    string text,
    ButtonEnum buttons,
    Icon icon,
    WindowStartupLocation startupLocation) : IMsBox<ButtonResult>
{
    public Task<ButtonResult> ShowWindowDialogAsync(Window? owner)
    {
        var result = new TaskCompletionSource<ButtonResult>();
        ButtonResult? pressed = null;
        var window = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            CanResize = false,
            ShowInTaskbar = owner is null,
            WindowStartupLocation = owner is null && startupLocation == WindowStartupLocation.CenterOwner
                ? WindowStartupLocation.CenterScreen
                : startupLocation
        };
        var scope = new NameScope();
        NameScope.SetNameScope(window, scope);
        window.Content = CreateContent(scope, false, r =>
        {
            pressed = r;
            window.Close();
        });
        // Closing by the frame gives the "no answer" result: Cancel, No for YesNo, None for Ok.
        window.Closed += (_, _) => result.TrySetResult(pressed ?? ClosedResult());

        if (owner is null)
            window.Show();
        else
            _ = window.ShowDialog(owner);

        return result.Task;
    }

    public Task<ButtonResult> ShowAsPopupAsync(Window? owner)
    {
        var layer = owner is null ? null : OverlayLayer.GetOverlayLayer(owner);
        if (owner is null || layer is null)
            return ShowWindowDialogAsync(owner);

        var result = new TaskCompletionSource<ButtonResult>();
        // A dimmed panel over the whole owner keeps the mouse off the owner's controls while the box is up
        // (the keyboard still reaches them). Closing the owner ends the box with the "no answer" result.
        var overlay = new Panel
        {
            Background = new SolidColorBrush(Colors.Black, 0.3),
            Width = layer.Bounds.Width,
            Height = layer.Bounds.Height
        };
        void Resize(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != Visual.BoundsProperty) return;
            overlay.Width = layer.Bounds.Width;
            overlay.Height = layer.Bounds.Height;
        }

        void Finish(ButtonResult r)
        {
            layer.PropertyChanged -= Resize;
            owner.Closed -= OwnerClosed;
            layer.Children.Remove(overlay);
            result.TrySetResult(r);
        }
        void OwnerClosed(object? sender, EventArgs e) => Finish(ClosedResult());

        var box = new Border
        {
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.Gray,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        var scope = new NameScope();
        NameScope.SetNameScope(box, scope);
        box.Child = CreateContent(scope, true, Finish);
        box.Bind(Border.BackgroundProperty, box.GetResourceObservable("SystemControlBackgroundAltHighBrush"));
        overlay.Children.Add(box);
        owner.Closed += OwnerClosed;
        layer.PropertyChanged += Resize;
        layer.Children.Add(overlay);
        return result.Task;
    }

    private ButtonResult ClosedResult() => buttons switch
    {
        ButtonEnum.OkCancel or ButtonEnum.YesNoCancel => ButtonResult.Cancel,
        ButtonEnum.YesNo => ButtonResult.No,
        _ => ButtonResult.None
    };

    private ButtonResult[] Choices() => buttons switch
    {
        ButtonEnum.OkCancel => [ButtonResult.Ok, ButtonResult.Cancel],
        ButtonEnum.YesNo => [ButtonResult.Yes, ButtonResult.No],
        ButtonEnum.YesNoCancel => [ButtonResult.Yes, ButtonResult.No, ButtonResult.Cancel],
        _ => [ButtonResult.Ok]
    };

    private Control CreateContent(INameScope scope, bool withTitle, Action<ButtonResult> press)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 16, 0, 0)
        };
        var choices = Choices();
        foreach (var choice in choices)
        {
            var button = new Button
            {
                Name = choice.ToString(),
                Content = choice == ButtonResult.Ok ? "OK" : choice.ToString(),
                MinWidth = 80,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                // Enter presses the first button, Escape the last one when it means "no answer".
                IsDefault = choice == choices[0],
                IsCancel = choice == choices[^1] && choice == ClosedResult()
            };
            button.Click += (_, _) => press(choice);
            scope.Register(button.Name, button);
            row.Children.Add(button);
        }

        var message = new SelectableTextBlock
        {
            Name = "Text",
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 520,
            VerticalAlignment = VerticalAlignment.Center
        };
        scope.Register(message.Name, message);

        var body = new DockPanel { Margin = new Thickness(16), MinWidth = 280 };
        DockPanel.SetDock(row, Dock.Bottom);
        body.Children.Add(row);
        if (withTitle)
        {
            var caption = new TextBlock { Text = title, FontWeight = FontWeight.Bold, Margin = new Thickness(0, 0, 0, 8) };
            DockPanel.SetDock(caption, Dock.Top);
            body.Children.Add(caption);
        }
        if (icon != Icon.None)
        {
            // A coloured disc with a plain ASCII/Latin-1 mark, so it shows in any font.
            var glyph = new TextBlock
            {
                Name = "Icon",
                Text = icon == Icon.Error ? "×" : "!",
                FontSize = 22,
                FontWeight = FontWeight.Bold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var disc = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18),
                Background = icon == Icon.Error ? Brushes.Firebrick : Brushes.DarkOrange,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = glyph
            };
            DockPanel.SetDock(disc, Dock.Left);
            scope.Register(glyph.Name, glyph);
            body.Children.Add(disc);
        }
        body.Children.Add(message);
        return body;
    }
}
