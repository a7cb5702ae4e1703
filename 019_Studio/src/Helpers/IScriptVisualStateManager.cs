using System.Reactive.Disposables;
using Avalonia.Controls;

namespace Studio.Helpers;

/// <summary>Keeps the visual state of a script document's view (such as its scroll position) while it is shown.</summary>
public interface IScriptVisualStateManager
{
    /// <summary>Starts keeping the state of the view: it is restored now and followed until the result is disposed.</summary>
    IDisposable Attach(Control scriptView);
}

/// <summary>Keeps nothing: each view starts in its default state.</summary>
public sealed class EmptyScriptVisualStateManager : IScriptVisualStateManager
{
    public IDisposable Attach(Control scriptView) => Disposable.Empty;
}
