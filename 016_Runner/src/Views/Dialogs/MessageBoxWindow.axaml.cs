using Avalonia.Controls;
using Avalonia.Layout;
using Runner.Core.MessageBox;
using UiText = Runner.LocalizationUI.Resources;
using DialogResult = Runner.Core.Util.DialogResult;

namespace Runner.Views.Dialogs;

/// <summary>
/// The Runner's message box: a header, a message, an optional picture and check box, and the
/// buttons of <see cref="MessageBoxArgs.Buttons"/> (or of <see cref="MessageBoxArgs.ButtonStyles"/>
/// when given). <see cref="Window.ShowDialog{TResult}(Window)"/> returns the pressed button's
/// <see cref="DialogResult"/>; closing the window without a button gives
/// <see cref="DialogResult.Cancel"/>.
/// </summary>
public partial class MessageBoxWindow : Window
{
    public MessageBoxWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Fills the window from <paramref name="args"/>. With a <see cref="MessageBoxArgsWithOption"/>
    /// its option is a check box: Yes pressed while it is ticked gives
    /// <see cref="DialogResult.YesToAll"/>, which the contact removal reads as "remove the
    /// connection's task runs too".
    /// </summary>
    public MessageBoxWindow(MessageBoxArgs args) : this()
    {
        Title = args.Header ?? string.Empty;
        header.Text = args.Header;
        header.IsVisible = !string.IsNullOrEmpty(args.Header);
        message.Text = args.Message;

        var bitmap = ImageBytes.ToBitmap(args.MessageBoxImage);
        image.Source = bitmap;
        image.IsVisible = bitmap is not null;

        if (args is MessageBoxArgsWithOption { OptionHeader: { Length: > 0 } optionHeader })
        {
            option.Content = optionHeader;
            option.IsVisible = true;
        }

        var styles = args.ButtonStyles?.ToList();
        if (styles is { Count: > 0 })
        {
            foreach (var style in styles)
                AddButton(style.ButtonEnum, style.Text, style.ImageBytes);
        }
        else if (args.Buttons == MessageBoxButtons.YesNo)
        {
            AddButton(DialogResult.Yes);
            AddButton(DialogResult.No);
        }
        else
        {
            AddButton(DialogResult.Ok);
        }
    }

    /// <summary>The result of a button press, with the check box taken into account.</summary>
    internal DialogResult ResultOf(DialogResult pressed)
        => pressed == DialogResult.Yes && option.IsVisible && option.IsChecked == true
            ? DialogResult.YesToAll
            : pressed;

    private void AddButton(DialogResult result, string? text = null, byte[]? imageBytes = null)
    {
        object content = text ?? DefaultText(result);
        if (ImageBytes.ToBitmap(imageBytes) is { } bitmap)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            panel.Children.Add(new Image { Source = bitmap, Width = 16, Height = 16 });
            panel.Children.Add(new TextBlock { Text = text ?? DefaultText(result), VerticalAlignment = VerticalAlignment.Center });
            content = panel;
        }

        var button = new Button
        {
            Content = content,
            MinWidth = 80,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            IsDefault = result is DialogResult.Ok or DialogResult.Yes,
            IsCancel = result is DialogResult.No or DialogResult.Cancel,
            Tag = result,
        };
        if (button.IsDefault)
            button.Classes.Add("accent");
        button.Click += (_, _) => Close(ResultOf(result));
        buttons.Children.Add(button);
        if (buttons.Children.Count == 1)
            Opened += (_, _) => button.Focus();
    }

    private static string DefaultText(DialogResult result) => result switch
    {
        DialogResult.Yes or DialogResult.YesToAll or DialogResult.YesWithOption => UiText.Dialog_Yes,
        DialogResult.No => UiText.Dialog_No,
        DialogResult.Cancel => UiText.Dialog_Cancel,
        _ => UiText.Dialog_Ok,
    };
}
