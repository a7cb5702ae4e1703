using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Studio.ViewModels.ProjectScreen;

// The run of the active script through the engine, and the panels that show it.
public partial class ProjectScreenViewModel
{
    private void InitializeExecution()
    {
        StartScript = Unavailable();
        StartDebug = Unavailable();
        StartByStep = ReactiveCommand.Create<object>(_ => { }, Observable.Return(false));
        PauseExecution = Unavailable();
        StopExecution = Unavailable();
        ContinueExecution = Unavailable();
        NextStep = Unavailable();
    }
}
