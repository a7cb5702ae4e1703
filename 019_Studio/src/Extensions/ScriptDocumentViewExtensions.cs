using System.Reactive.Disposables;
using Splat;
using Studio.Helpers;
using Studio.Views.ProjectScreen;

namespace Studio.Extensions;

internal static class ScriptDocumentViewExtensions
{
    /// <summary>Attaches the registered visual state manager to the script document view, if any.</summary>
    internal static IDisposable BindVisualStateManager(this ScriptDocumentView view)
        => Locator.Current.GetService<IScriptVisualStateManager>()?.Attach(view) ?? Disposable.Empty;
}
