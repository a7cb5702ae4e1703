using Avalonia;
using Avalonia.Metadata;
using Dock.Model.Avalonia.Controls;

[assembly: XmlnsDefinition("https://studio.example/studio", "Studio.Controls")]

namespace Studio.Controls;

/// <summary>
/// A tool panel of the project screen. Its content (a <see cref="System.Func{T,TResult}"/> of the
/// service provider) shows the view model kept in <see cref="Tag"/>.
/// </summary>
public class StudioDockTool : Tool
{
    public static readonly StyledProperty<object?> TagProperty =
        AvaloniaProperty.Register<StudioDockTool, object?>(nameof(Tag));

    public object? Tag
    {
        get => GetValue(TagProperty);
        set => SetValue(TagProperty, value);
    }
}

/// <summary>
/// A script document tab of the project screen; <see cref="Tag"/> holds its document view model.
/// Closing the tab only raises <see cref="Closed"/>: the screen's view model decides whether the
/// document goes, and the tab is removed with it.
/// </summary>
public class StudioDockDocument : Document
{
    public static readonly StyledProperty<object?> TagProperty =
        AvaloniaProperty.Register<StudioDockDocument, object?>(nameof(Tag));

    public object? Tag
    {
        get => GetValue(TagProperty);
        set => SetValue(TagProperty, value);
    }

    public event EventHandler? Closed;

    public override bool OnClose()
    {
        Closed?.Invoke(this, EventArgs.Empty);
        return false;
    }
}
