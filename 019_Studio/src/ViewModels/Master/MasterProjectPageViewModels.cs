using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR.Master.Projects;
using ReactiveUI;
using Studio.Interactions;
using Studio.Localization;
using UI.Core;

namespace Studio.ViewModels.Master;

/// <summary>The page that creates a master project with its name, first version and description, and links the project to it.</summary>
public class MasterProjectCreatingViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly MasterProjectSetupViewModel _host;
    private string _name;
    private string _version = "1.0.0";
    private string _description = string.Empty;
    private readonly ObservableAsPropertyHelper<string?> _versionError;
    private readonly ObservableAsPropertyHelper<bool> _isLoading;

    public MasterProjectCreatingViewModel(MasterProjectSetupViewModel host)
    {
        _host = host;
        _name = host.Project.Name;
        _versionError = this.WhenAnyValue(x => x.Version)
            .Select(v => System.Version.TryParse(v, out _) ? null : UIElements.Controls_MasterUpload_InvalidVersionFormat)
            .ToProperty(this, x => x.VersionError);
        var canCreate = this.WhenAnyValue(x => x.Name, x => x.VersionError,
            (name, error) => host.Master.IsConnected && !string.IsNullOrWhiteSpace(name) && error is null);
        Create = ReactiveCommand.CreateFromTask(async () =>
        {
            var project = await host.Master.CreateProjectAsync(Name.Trim(), Description);
            host.Link(project, Version.Trim());
        }, canCreate);
        Create.ThrownExceptions.SelectMany(e => MessageInteractions.MasterProjectGetInfoError.Handle(e)).Subscribe();
        _isLoading = Create.IsExecuting.ToProperty(this, x => x.IsLoading);
        Back = ReactiveCommand.CreateFromObservable(() => host.Router.NavigateBack.Execute().Select(_ => Unit.Default));
    }

    public string UrlPathSegment => "create";

    public IScreen HostScreen => _host;

    public bool IsConnected => _host.Master.IsConnected;

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    /// <summary>The version to upload first.</summary>
    public string Version { get => _version; set => this.RaiseAndSetIfChanged(ref _version, value); }

    public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }

    public string? VersionError => _versionError.Value;

    public bool IsLoading => _isLoading.Value;

    public ReactiveCommand<Unit, Unit> Create { get; }

    public ReactiveCommand<Unit, Unit> Back { get; }
}

/// <summary>The page that lists the master's projects, to link the project to one of them.</summary>
public class MasterProjectSelectViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly MasterProjectSetupViewModel _host;
    private MasterProject? _selectedProject;
    private readonly ObservableAsPropertyHelper<bool> _isLoading;
    private readonly ObservableAsPropertyHelper<bool> _hasNoProjects;

    public MasterProjectSelectViewModel(MasterProjectSetupViewModel host)
    {
        _host = host;
        LoadProjects = ReactiveCommand.CreateFromTask(async () =>
        {
            Projects.Clear();
            if (host.Master.IsConnected)
            {
                foreach (var project in await host.Master.GetProjectsAsync())
                {
                    Projects.Add(project);
                }
            }
        });
        LoadProjects.ThrownExceptions.SelectMany(e => MessageInteractions.MasterProjectGetInfoError.Handle(e)).Subscribe();
        _isLoading = LoadProjects.IsExecuting.ToProperty(this, x => x.IsLoading);
        _hasNoProjects = LoadProjects.IsExecuting.Select(busy => !busy && IsConnected && Projects.Count == 0)
            .ToProperty(this, x => x.HasNoProjects);
        Select = ReactiveCommand.Create(() => host.Link(SelectedProject!), this.WhenAnyValue(x => x.SelectedProject).Select(p => p is not null));
        Back = ReactiveCommand.CreateFromObservable(() => host.Router.NavigateBack.Execute().Select(_ => Unit.Default));
        LoadProjects.Execute().Subscribe();
    }

    public string UrlPathSegment => "select";

    public IScreen HostScreen => _host;

    public bool IsConnected => _host.Master.IsConnected;

    public ObservableCollection<MasterProject> Projects { get; } = new();

    public MasterProject? SelectedProject { get => _selectedProject; set => this.RaiseAndSetIfChanged(ref _selectedProject, value); }

    public bool IsLoading => _isLoading.Value;

    /// <summary>Whether the master, connected, has no project.</summary>
    public bool HasNoProjects => _hasNoProjects.Value;

    public ReactiveCommand<Unit, Unit> LoadProjects { get; }

    public ReactiveCommand<Unit, Unit> Select { get; }

    public ReactiveCommand<Unit, Unit> Back { get; }
}

/// <summary>
/// The page that uploads the project as a new version of its master project. The new version
/// must read as a version (digits and dots), be higher than the master's current version, and
/// not lower than the version last uploaded from the project.
/// </summary>
public class MasterProjectUploadViewModel : ViewModelBase, IRoutableViewModel
{
    private readonly MasterProjectSetupViewModel _host;
    private string _newVersion;
    private string? _currentVersion;
    private string? _minimumVersion;
    private bool _makeCurrent = true;
    private readonly ObservableAsPropertyHelper<string?> _versionError;
    private readonly ObservableAsPropertyHelper<bool> _isUploading;

    public MasterProjectUploadViewModel(MasterProjectSetupViewModel host, MasterProject project, string? newVersion)
    {
        _host = host;
        Project = project;
        _currentVersion = project.Version;
        _minimumVersion = host.Project.Master?.Version;
        _newVersion = newVersion ?? NextVersion(_minimumVersion ?? project.Version);
        _versionError = this.WhenAnyValue(x => x.NewVersion, x => x.CurrentVersion, x => x.MinimumVersion, CheckVersion)
            .ToProperty(this, x => x.VersionError);
        Upload = ReactiveCommand.CreateFromTask(UploadAsync, this.WhenAnyValue(x => x.VersionError).Select(e => e is null));
        Upload.ThrownExceptions.SelectMany(e => MessageInteractions.MasterProjectUploadError.Handle(e)).Subscribe();
        _isUploading = Upload.IsExecuting.ToProperty(this, x => x.IsUploading);
    }

    public string UrlPathSegment => "upload";

    public IScreen HostScreen => _host;

    public MasterProject Project { get; }

    public string? CurrentVersion { get => _currentVersion; private set => this.RaiseAndSetIfChanged(ref _currentVersion, value); }

    /// <summary>The version last uploaded from the project, which a new one may not be lower than.</summary>
    public string? MinimumVersion { get => _minimumVersion; private set => this.RaiseAndSetIfChanged(ref _minimumVersion, value); }

    public string NewVersion { get => _newVersion; set => this.RaiseAndSetIfChanged(ref _newVersion, value); }

    /// <summary>Whether the version uploaded becomes the master project's current one.</summary>
    public bool MakeCurrent { get => _makeCurrent; set => this.RaiseAndSetIfChanged(ref _makeCurrent, value); }

    /// <summary>Why the new version can't be uploaded; null when it can.</summary>
    public string? VersionError => _versionError.Value;

    public bool IsUploading => _isUploading.Value;

    /// <summary>Uploads the project's folder as the new version; its result tells that it is on the master.</summary>
    public ReactiveCommand<Unit, Unit> Upload { get; }

    private static string? CheckVersion(string version, string? current, string? minimum)
    {
        if (!System.Version.TryParse(version, out var parsed))
        {
            return UIElements.Controls_MasterUpload_InvalidVersionFormat;
        }

        if (System.Version.TryParse(minimum, out var lowest) && parsed < lowest)
        {
            return UIElements.Controls_MasterUpload_LowProjectVersionThanMinimum;
        }

        return System.Version.TryParse(current, out var currentVersion) && parsed <= currentVersion
            ? UIElements.Controls_MasterUpload_LowProjectVersionThanCurrent
            : null;
    }

    /// <summary>The version after the one given, its last number one higher; 1.0.0 when there is none.</summary>
    private static string NextVersion(string? version)
    {
        if (!System.Version.TryParse(version, out var parsed))
        {
            return "1.0.0";
        }

        var parts = parsed.ToString().Split('.');
        parts[^1] = (int.Parse(parts[^1]) + 1).ToString();
        return string.Join('.', parts);
    }

    private async Task UploadAsync()
    {
        var version = NewVersion.Trim();
        await using (var archive = await _host.ArchiveAsync())
        {
            await _host.Master.UploadVersionAsync(Project.Id, version, archive, MakeCurrent);
        }

        _host.KeepUploadedVersion(version);
        MinimumVersion = version;
        if (MakeCurrent || CurrentVersion is null)
        {
            CurrentVersion = version;
        }

        await MessageInteractions.Information.Handle(Localization.Messages.MessageBox_MasterUpload_SuccessMessage);
    }
}
