using ReactiveUI;

namespace UI.Core;

/// <summary>The base of the Studio's view models: a ReactiveUI object.</summary>
public abstract class ViewModelBase : ReactiveObject
{
}
