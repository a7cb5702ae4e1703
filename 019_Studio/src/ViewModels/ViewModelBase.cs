using ReactiveUI;

namespace UI.Core;

/// <summary>The base of the Studio's view models: a ReactiveUI object.</summary>
public abstract class ViewModelBase : ReactiveObject
{
    /// <summary>Shows the folder in the system's file manager.</summary>
    protected static void OpenInExplorer(string path) => Studio.Helpers.OpenLinkHelper.Open(path);
}
