using System.Collections.ObjectModel;
using System.IO.Abstractions;
using System.Reactive;
using System.Reactive.Linq;
using BR.Dependencies;
using BR.Dependencies.Services;
using BR.Master.Packages;
using BR.NuGet;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using ReactiveUI;
using Splat;
using Studio.Interactions;
using Studio.Localization;
using Studio.MasterServer;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>
/// The dependency manager of a project: the packages its <c>packages.config</c> lists, and those of the master's
/// storage once "Update" read it. "Download" takes the chosen version of the selected package from the master into
/// the local dependency folder, where the project's run loads it from, and makes it the project's version; a
/// package's remove button takes it off the project.
/// </summary>
public class DependencyManagerViewModel : ViewModelBase
{
    private readonly string _projectDirectory;
    private readonly UserConnection _master;
    private readonly IPackagesConfigFactory _packagesConfig;
    private readonly ILocalDependencyFolderFactory _folders;
    private readonly IGlobalCacheService _cache;
    private readonly INuGetFrameworkProvider _framework;
    private readonly ObservableAsPropertyHelper<bool> _isBusy;
    private readonly HashSet<string> _storageIds = new(StringComparer.OrdinalIgnoreCase);
    private DependencyManagerModel? _selectedDependency;
    private NuGetVersion? _selectedVersion;
    private string _statusText = UIElements.NugetManagerWindow_Indicator_Loading;

    public DependencyManagerViewModel(string projectDirectory, UserConnection? master = null, IPackagesConfigFactory? packagesConfig = null,
        ILocalDependencyFolderFactory? folders = null, INuGetFrameworkProvider? framework = null)
    {
        _projectDirectory = projectDirectory;
        _master = master ?? Locator.Current.GetService<UserConnection>() ?? new UserConnection();
        var fileSystem = Locator.Current.GetService<IFileSystem>() ?? new FileSystem();
        _packagesConfig = packagesConfig ?? Locator.Current.GetService<IPackagesConfigFactory>() ?? new PackagesConfigFactory(fileSystem);
        _folders = folders ?? Locator.Current.GetService<ILocalDependencyFolderFactory>() ?? new LocalDependencyFolderFactory(fileSystem);
        _framework = framework ?? Locator.Current.GetService<INuGetFrameworkProvider>() ?? new NuGetFrameworkProvider();
        _cache = new GlobalCacheService(_framework, fileSystem, _folders);

        foreach (var reference in _packagesConfig.Read(projectDirectory))
        {
            var identity = reference.PackageIdentity;
            var model = new DependencyManagerModel(identity.Id, RemoveAsync)
            {
                IsCurrentProject = true, CurrentVersion = identity.Version, Versions = new[] { identity.Version }
            };
            ReadLocal(model);
            Dependencies.Add(model);
        }

        var canDownload = this.WhenAnyValue(x => x.SelectedDependency, x => x.SelectedVersion, (d, v) => d is not null && v is not null);
        DownloadDependencyFromMaster = ReactiveCommand.CreateFromTask(DownloadAsync, canDownload);
        UpdateDependencyListFromMaster = ReactiveCommand.CreateFromTask(UpdateAsync);
        _isBusy = DownloadDependencyFromMaster.IsExecuting.CombineLatest(UpdateDependencyListFromMaster.IsExecuting, (a, b) => a || b)
            .ToProperty(this, x => x.IsBusy);
        DownloadDependencyFromMaster.ThrownExceptions.Merge(UpdateDependencyListFromMaster.ThrownExceptions)
            .SelectMany(e => MessageInteractions.Error.Handle(e)).Subscribe();
    }

    public ObservableCollection<DependencyManagerModel> Dependencies { get; } = new();

    public DependencyManagerModel? SelectedDependency { get => _selectedDependency; set => this.RaiseAndSetIfChanged(ref _selectedDependency, value); }

    public NuGetVersion? SelectedVersion { get => _selectedVersion; set => this.RaiseAndSetIfChanged(ref _selectedVersion, value); }

    public bool IsBusy => _isBusy.Value;

    public string StatusText { get => _statusText; private set => this.RaiseAndSetIfChanged(ref _statusText, value); }

    public ReactiveCommand<Unit, Unit> DownloadDependencyFromMaster { get; }

    public ReactiveCommand<Unit, Unit> UpdateDependencyListFromMaster { get; }

    /// <summary>Asks the view to choose the first (newest) version of the selected package.</summary>
    public Interaction<Unit, Unit> UpdateSelectIndex { get; } = new();

    /// <summary>Asks the view to select the package again, so that its details and versions are shown anew.</summary>
    public Interaction<DependencyManagerModel, Unit> RefreshSelectInteraction { get; } = new();

    /// <summary>Asks whether to download a package at the version the project already has on this machine.</summary>
    public Interaction<Unit, bool> ErrorDuplicateInstallInteraction { get; } = new();

    /// <summary>Tells that the master's storage does not have the package at that version.</summary>
    public Interaction<Unit, Unit> ErrorMaterStorageInteraction { get; } = new();

    /// <summary>Reads the master's storage: its packages join the list, and each package offers the versions kept there.</summary>
    private async Task UpdateAsync()
    {
        StatusText = UIElements.NugetManagerWindow_Indicator_Loading;
        var packages = await GetMasterPackagesAsync();
        _storageIds.Clear();
        _storageIds.UnionWith(packages.Select(p => p.Id));
        foreach (var model in Dependencies.Where(d => packages.All(p => !Same(p.Id, d.Name))).ToList())
        {
            // A package of the project that the storage lacks keeps only its own version.
            model.Versions = model.CurrentVersion is { } current ? new[] { current } : Array.Empty<NuGetVersion>();
        }

        foreach (var package in packages)
        {
            var model = Dependencies.FirstOrDefault(d => Same(d.Name, package.Id));
            if (model is null)
            {
                model = new DependencyManagerModel(package.Id, RemoveAsync);
                Dependencies.Add(model);
            }

            model.Versions = package.Versions.Select(v => NuGetVersion.TryParse(v, out var version) ? version : null).OfType<NuGetVersion>()
                .OrderDescending().ToList();
            if (!model.IsLoaded)
            {
                // The project's own copy describes itself; the storage describes the others.
                model.Description = package.Description;
                model.Author = package.Authors;
                model.Company = package.Owners;
                model.Icon = package.Icon;
            }
        }

        if (SelectedDependency is { } selected)
        {
            await RefreshSelectInteraction.Handle(selected);
            await UpdateSelectIndex.Handle(Unit.Default);
        }
    }

    /// <summary>
    /// Downloads the selected version of the selected package from the master's storage into the local dependency
    /// folder (a copy there at that version is replaced) and makes it the project's version of the package.
    /// </summary>
    private async Task DownloadAsync()
    {
        if (SelectedDependency is not { } model || SelectedVersion is not { } version)
        {
            return;
        }

        if (model.IsCurrentProject && model.IsLoaded && version.Equals(model.CurrentVersion) && !await ErrorDuplicateInstallInteraction.Handle(Unit.Default))
        {
            return;
        }

        StatusText = UIElements.MasterProjectViewModel_ProgressLabel;
        var package = (await GetMasterPackagesAsync()).FirstOrDefault(p => Same(p.Id, model.Name));
        var stored = package?.Versions.FirstOrDefault(v => NuGetVersion.TryParse(v, out var parsed) && parsed.Equals(version));
        if (package is null || stored is null)
        {
            await ErrorMaterStorageInteraction.Handle(Unit.Default);
            return;
        }

        _storageIds.Add(package.Id);

        var identity = new PackageIdentity(package.Id, version);
        var folder = _folders.GetPackagesFolder();
        var resolver = new VersionFolderPathResolver(folder);
        var installPath = resolver.GetInstallPath(identity.Id, identity.Version);
        var file = resolver.GetPackageFilePath(identity.Id, identity.Version);
        var download = Path.Combine(folder, $"{identity}.{Guid.NewGuid():N}.download");
        try
        {
            await using (var stream = File.Create(download))
            {
                await _master.DownloadPackageAsync(package.Id, stored, stream);
            }

            using (var reader = new PackageArchiveReader(download))
            {
                if (!reader.GetIdentity().Equals(identity))
                {
                    throw new InvalidDataException($"The master gave {reader.GetIdentity()} for {identity}.");
                }
            }

            // The copy there was is replaced: its extracted files go, and the new package is extracted from its file.
            if (Directory.Exists(installPath))
            {
                Directory.Delete(installPath, recursive: true);
            }

            Directory.CreateDirectory(installPath);
            File.Move(download, file);
        }
        finally
        {
            File.Delete(download);
        }

        _cache.FindPackage(identity);

        var references = _packagesConfig.Read(_projectDirectory).Where(r => !Same(r.PackageIdentity.Id, identity.Id))
            .Append(new PackageReference(identity, _framework.TargetFramework))
            .OrderBy(r => r.PackageIdentity.Id, StringComparer.OrdinalIgnoreCase).ToList();
        _packagesConfig.Write(_projectDirectory, references);

        model.IsCurrentProject = true;
        model.CurrentVersion = version;
        ReadLocal(model);
        await RefreshSelectInteraction.Handle(model);
    }

    /// <summary>Takes the package off the project's <c>packages.config</c>; a package the storage does not offer leaves the list.</summary>
    private async Task RemoveAsync(DependencyManagerModel model)
    {
        _packagesConfig.Write(_projectDirectory, _packagesConfig.Read(_projectDirectory).Where(r => !Same(r.PackageIdentity.Id, model.Name)).ToList());
        model.IsCurrentProject = false;
        model.IsLoaded = false;
        if (!_storageIds.Contains(model.Name))
        {
            Dependencies.Remove(model);
            if (SelectedDependency == model)
            {
                SelectedDependency = null;
            }
        }

        model.CurrentVersion = null;
        if (SelectedDependency == model)
        {
            await RefreshSelectInteraction.Handle(model);
        }
    }

    private async Task<IReadOnlyList<MasterPackage>> GetMasterPackagesAsync()
    {
        if (!await _master.ConnectFromSettingAsync())
        {
            throw new InvalidOperationException($"The Studio is not connected to a master: set {UserConnection.AddressVariable} to its address, with the login and password as its user part.");
        }
        return await _master.GetPackagesAsync();
    }

    /// <summary>Finds the package at its current version on this machine and takes its description from there.</summary>
    private void ReadLocal(DependencyManagerModel model)
    {
        if (model.CurrentVersion is not { } version)
        {
            return;
        }

        string? installPath;
        try
        {
            installPath = _cache.FindPackage(new PackageIdentity(model.Name, version));
        }
        catch (InvalidDataException)
        {
            installPath = null;
        }

        model.IsLoaded = installPath is not null;
        if (installPath is null)
        {
            return;
        }

        using var reader = new PackageFolderReader(installPath);
        var nuspec = reader.NuspecReader;
        model.Description = nuspec.GetDescription();
        model.Author = nuspec.GetAuthors();
        model.Company = nuspec.GetOwners();
        if (nuspec.GetIcon() is { Length: > 0 } icon && File.Exists(Path.Combine(installPath, icon)))
        {
            model.Icon = File.ReadAllBytes(Path.Combine(installPath, icon));
        }
    }

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
