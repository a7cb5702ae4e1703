using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen;

/// <summary>The run of the project screen: the id of the step it is at, for the views to highlight.</summary>
public class ExecutionManager : ViewModelBase
{
    private string? _currentStepId;

    public string? CurrentStepId
    {
        get => _currentStepId;
        set => this.RaiseAndSetIfChanged(ref _currentStepId, value);
    }
}
