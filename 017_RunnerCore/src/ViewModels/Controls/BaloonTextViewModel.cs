using ReactiveUI.SourceGenerators;

namespace Runner.Core.ViewModels.Controls;

/// <summary>
/// A balloon (pop-up hint) that shows a short text.
/// </summary>
public partial class BaloonTextViewModel : ViewModelBase
{
    public BaloonTextViewModel()
    {
        Text = string.Empty;
    }

    /// <summary>The text in the balloon.</summary>
    [Reactive]
    public partial string Text { get; set; }

    /// <summary>Whether the balloon is shown.</summary>
    [Reactive]
    public partial bool IsVisible { get; set; }
}
