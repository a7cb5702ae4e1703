using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>The "go to step" dialog: a step number between the first and the last step.</summary>
public class GoToStepIndexViewModel : ViewModelBase
{
    private string _stepIndex;

    public GoToStepIndexViewModel(int minIndex, int maxIndex)
    {
        MinIndex = minIndex;
        MaxIndex = maxIndex;
        _stepIndex = minIndex.ToString();
        ConfirmCommand = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.StepIndex).Select(_ => Index is not null));
    }

    public int MinIndex { get; }

    public int MaxIndex { get; }

    public string StepIndex { get => _stepIndex; set => this.RaiseAndSetIfChanged(ref _stepIndex, value); }

    /// <summary>The number typed, when it is one of a step.</summary>
    public int? Index => int.TryParse(StepIndex, out var index) && index >= MinIndex && index <= MaxIndex ? index : null;

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
}
