using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels;

/// <summary>
/// The Studio's main window: the screen shown (through ReactiveUI routing), first the project
/// screen, and the commands that open the settings and About screens. A screen goes back to the
/// previous one through the router's back navigation.
/// </summary>
public class MainViewModel : ViewModelBase, IScreen
{
    private readonly IServiceProvider _services;

    public MainViewModel(IServiceProvider services)
    {
        _services = services;
        ShowSettingsCommand = ReactiveCommand.CreateFromObservable(() => NavigateTo<SettingsScreen.SettingsScreenViewModel>());
        ShowAboutCommand = ReactiveCommand.CreateFromObservable(() => NavigateTo<AboutProductViewModel>());
        ProjectScreen = ActivatorUtilities.CreateInstance<ProjectScreen.ProjectScreenViewModel>(services, this);
        Router.NavigationStack.Add(ProjectScreen);
    }

    public RoutingState Router { get; } = new();

    /// <summary>The first screen; the toolbar's file commands are its own.</summary>
    public ProjectScreen.ProjectScreenViewModel ProjectScreen { get; }

    public string Title => App.Title;

    public ReactiveCommand<Unit, Unit> ShowSettingsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowAboutCommand { get; }

    /// <summary>Shows a screen of the given view model type, unless it is shown already.</summary>
    private IObservable<Unit> NavigateTo<T>() where T : IRoutableViewModel
    {
        if (Router.GetCurrentViewModel() is T)
        {
            return Observable.Return(Unit.Default);
        }

        return Router.Navigate.Execute(_services.GetRequiredService<T>()).Select(_ => Unit.Default);
    }
}
