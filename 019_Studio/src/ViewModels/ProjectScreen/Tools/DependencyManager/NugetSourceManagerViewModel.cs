using System.Collections.ObjectModel;
using System.IO.Abstractions;
using System.Reactive;
using System.Reactive.Linq;
using BR.Dependencies;
using BR.NuGet;
using ReactiveUI;
using Splat;
using Studio.Interactions;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>
/// The NuGet source editor: the package sources of <see cref="INuGetSettingsManager"/> (its <c>NuGet.Config</c> in
/// the local dependency folder), to add, edit (name, and a feed's address or a local folder), switch on or off and
/// remove, then save; the suite's own sources are shown frozen.
/// </summary>
public class NugetSourceManagerViewModel : ViewModelBase
{
    private readonly INuGetSettingsManager _settings;
    private NugetSourceViewModel _selectedNugetSource;

    public NugetSourceManagerViewModel(INuGetSettingsManager? settings = null)
    {
        _settings = settings ?? Locator.Current.GetService<INuGetSettingsManager>()
            ?? new NuGetSettingsManager(new LocalDependencyFolderFactory(new FileSystem()));
        NugetSources = new ObservableCollection<NugetSourceViewModel>(_settings.GetSources().Select(s => new NugetSourceViewModel(s)));
        // The suite's sources are always there, so a source is always selected.
        _selectedNugetSource = NugetSources[0];

        var canEdit = this.WhenAnyValue(x => x.SelectedNugetSource).Select(s => s is { IsFrozen: false });
        AddNugetSourceCommand = ReactiveCommand.Create(() =>
        {
            var number = 1;
            while (NugetSources.Any(s => string.Equals(s.Name, $"Package source {number}", StringComparison.OrdinalIgnoreCase)))
            {
                number++;
            }

            var source = new NugetSourceViewModel(new NugetSource($"Package source {number}", "", true, false));
            NugetSources.Add(source);
            SelectedNugetSource = source;
        });
        RemoveNugetSourceCommand = ReactiveCommand.Create(() =>
        {
            var index = NugetSources.IndexOf(SelectedNugetSource);
            NugetSources.Remove(SelectedNugetSource);
            SelectedNugetSource = NugetSources[Math.Min(index, NugetSources.Count - 1)];
        }, canEdit);
        SelectLocalPathCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var source = SelectedNugetSource;
            if (await OpenFolderBrowserDialogInteraction.Handle(Unit.Default) is { Length: > 0 } path)
            {
                source.Source = path;
            }
        }, canEdit);
        SaveNugetSourcesCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var sources = NugetSources.Select(s => s.ToSource()).ToList();
            if (sources.FirstOrDefault(s => !s.IsFrozen && !IsValid(s)) is { } invalid)
            {
                throw new ArgumentException($"The source '{invalid.Name}' needs a name, and an http(s) address or a full folder path: '{invalid.Source}'.");
            }

            _settings.SaveSources(sources);
            await CloseInteraction.Handle(Unit.Default);
        });
        SaveNugetSourcesCommand.ThrownExceptions.SelectMany(e => MessageInteractions.Error.Handle(e)).Subscribe();
        CancelCommand = ReactiveCommand.CreateFromObservable(() => CloseInteraction.Handle(Unit.Default));
    }

    public ObservableCollection<NugetSourceViewModel> NugetSources { get; }

    public NugetSourceViewModel SelectedNugetSource
    {
        get => _selectedNugetSource;
        // The list box clears its selection while its items change; the editor keeps the source it shows.
        set => this.RaiseAndSetIfChanged(ref _selectedNugetSource, value ?? _selectedNugetSource);
    }

    public ReactiveCommand<Unit, Unit> AddNugetSourceCommand { get; }

    public ReactiveCommand<Unit, Unit> RemoveNugetSourceCommand { get; }

    public ReactiveCommand<Unit, Unit> SelectLocalPathCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveNugetSourcesCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public Interaction<Unit, Unit> CloseInteraction { get; } = new();

    /// <summary>Asks for a folder; null when none was chosen.</summary>
    public Interaction<Unit, string> OpenFolderBrowserDialogInteraction { get; } = new();

    /// <summary>A named source whose address is an http(s) feed or a rooted local folder path.</summary>
    private static bool IsValid(NugetSource source)
        => source.Name.Length > 0
           && (Uri.TryCreate(source.Source, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" || Path.IsPathFullyQualified(source.Source));
}
