using ReactiveUI;

namespace Runner.Core.ViewModels;

/// <summary>
/// Base of the Runner's view models: a <see cref="ReactiveObject"/>, so property changes reach
/// the views and can be observed with WhenAnyValue.
/// </summary>
public class ViewModelBase : ReactiveObject
{
}
