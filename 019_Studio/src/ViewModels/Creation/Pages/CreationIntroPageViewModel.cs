using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.Creation;

/// <summary>The wizard's first page: a new script or a new project.</summary>
public class CreationIntroPageViewModel : ViewModelBase, IRoutableViewModel
{
    public CreationIntroPageViewModel(FileCreationHostViewModel host)
    {
        HostScreen = host;
        CreateScript = ReactiveCommand.CreateFromObservable(
            () => host.Router.Navigate.Execute(new ScriptCreationPageViewModel(host)).Select(_ => Unit.Default));
        CreateProject = ReactiveCommand.CreateFromObservable(
            () => host.Router.Navigate.Execute(new ProjectCreationPageViewModel(host)).Select(_ => Unit.Default));
    }

    public string UrlPathSegment => "new";

    public IScreen HostScreen { get; }

    public ReactiveCommand<Unit, Unit> CreateScript { get; }

    public ReactiveCommand<Unit, Unit> CreateProject { get; }
}
