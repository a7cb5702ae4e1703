using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.Interactions;
using Studio.Project;
using UI.Core;

namespace Studio.ViewModels.Creation;

/// <summary>
/// A page of the wizard that creates a file: its name and folder, the template it is made from,
/// and the command that creates it. The window closes when <see cref="CreateCommand"/> has run.
/// </summary>
public abstract class FileCreationPageViewModel : ViewModelBase, IRoutableViewModel
{
    private string _name = string.Empty;
    private string _location;
    private FileTemplate? _selectedTemplate;

    protected FileCreationPageViewModel(FileCreationHostViewModel host, string location)
    {
        Host = host;
        _location = location;
        var canCreate = this.WhenAnyValue(x => x.Name, x => x.Location, x => x.SelectedTemplate,
            (name, folder, template) => !string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(folder) && template is not null);
        CreateCommand = ReactiveCommand.CreateFromTask(CreateAndKeepAsync, canCreate);
        // A failed creation says why and leaves the page open.
        CreateCommand.ThrownExceptions.SelectMany(e => MessageInteractions.Error.Handle(e)).Subscribe();
        CancelCommand = ReactiveCommand.Create(() => { });
        SelectLocation = ReactiveCommand.CreateFromTask(async () =>
        {
            if (await host.SelectDirectoryInteraction.Handle(Unit.Default) is { } folder)
            {
                Location = folder;
            }
        });
        LoadTemplates = ReactiveCommand.CreateFromTask(async () =>
        {
            Templates.Clear();
            foreach (var template in await GetTemplatesAsync())
            {
                Templates.Add(template);
            }
            SelectedTemplate = Templates.FirstOrDefault();
        });
        LoadTemplates.Execute().Subscribe();
    }

    public abstract string UrlPathSegment { get; }

    public IScreen HostScreen => Host;

    protected FileCreationHostViewModel Host { get; }

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    /// <summary>The folder the file is created in.</summary>
    public string Location { get => _location; set => this.RaiseAndSetIfChanged(ref _location, value); }

    public ObservableCollection<FileTemplate> Templates { get; } = new();

    public FileTemplate? SelectedTemplate { get => _selectedTemplate; set => this.RaiseAndSetIfChanged(ref _selectedTemplate, value); }

    /// <summary>Creates the file; its result is the file's path.</summary>
    public ReactiveCommand<Unit, string> CreateCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ReactiveCommand<Unit, Unit> SelectLocation { get; }

    public ReactiveCommand<Unit, Unit> LoadTemplates { get; }

    protected abstract Task<IEnumerable<FileTemplate>> GetTemplatesAsync();

    protected abstract Task<string> CreateAsync();

    private async Task<string> CreateAndKeepAsync()
    {
        var path = await CreateAsync();
        Host.CreatedFilePath = path;
        return path;
    }
}
