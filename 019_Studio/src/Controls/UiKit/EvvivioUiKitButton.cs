using Avalonia;
using Avalonia.Controls;

namespace UI.Controls;

/// <summary>
/// The button of the suite's UI kit. With <see cref="PathIconClasses"/> set, its content is a
/// <see cref="PathIcon"/> with those classes (such as "icon close"), whose glyph the
/// application's styles give. It is styled as a <see cref="Button"/>, so style selectors name it
/// as <c>Button</c>.
/// </summary>
public class EvvivioUiKitButton : Button
{
    public static readonly StyledProperty<string?> PathIconClassesProperty =
        AvaloniaProperty.Register<EvvivioUiKitButton, string?>(nameof(PathIconClasses));

    /// <summary>
    /// The classes of the icon shown as the content, separated by spaces; null or empty leaves the
    /// content as it is set.
    /// </summary>
    public string? PathIconClasses
    {
        get => GetValue(PathIconClassesProperty);
        set => SetValue(PathIconClassesProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(Button);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == PathIconClassesProperty && !string.IsNullOrWhiteSpace(PathIconClasses))
        {
            var icon = new PathIcon();
            icon.Classes.AddRange(Classes.Parse(PathIconClasses));
            Content = icon;
        }
    }
}
