using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Media;
using NuGet.Versioning;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>
/// A package of the dependency manager: one the project depends on (<see cref="IsCurrentProject"/>, at
/// <see cref="CurrentVersion"/>), or one of the master's storage, with the versions the storage holds.
/// </summary>
public class DependencyManagerModel : ViewModelBase
{
    /// <summary>The mark of a package found on this machine: a green disc with a white tick.</summary>
    private static readonly Lazy<IImage> LoadedImage = new(() => new DrawingImage(new DrawingGroup
    {
        Children =
        {
            new GeometryDrawing { Brush = new SolidColorBrush(Color.Parse("#1E8E3E")), Geometry = Geometry.Parse("M0,6 A6,6 0 1 1 12,6 A6,6 0 1 1 0,6 Z") },
            new GeometryDrawing { Brush = Brushes.White, Geometry = Geometry.Parse("M2.6,6.2 L3.7,5.1 L5.2,6.6 L8.4,3.4 L9.5,4.5 L5.2,8.8 Z") }
        }
    }));

    private string? _description;
    private string? _author;
    private string? _company;
    private byte[]? _icon;
    private bool _isLoaded;
    private NuGetVersion? _currentVersion;
    private IReadOnlyList<NuGetVersion> _versions = Array.Empty<NuGetVersion>();
    private bool _isCurrentProject;

    /// <param name="remove">Takes the package off the project; the command runs only for a package of the project.</param>
    public DependencyManagerModel(string name, Func<DependencyManagerModel, Task> remove)
    {
        Name = name;
        RemoveCommand = ReactiveCommand.CreateFromTask(() => remove(this), this.WhenAnyValue(x => x.IsCurrentProject));
    }

    /// <summary>The package's id.</summary>
    public string Name { get; }

    public string? Description
    {
        get => _description;
        set
        {
            this.RaiseAndSetIfChanged(ref _description, value);
            this.RaisePropertyChanged(nameof(SmallDescription));
        }
    }

    /// <summary>The description's first line, cut to a list row's length.</summary>
    public string SmallDescription
    {
        get
        {
            var line = (Description ?? "").Trim().Split('\n')[0].Trim();
            return line.Length <= 100 ? line : line[..99] + "…";
        }
    }

    public string? Author { get => _author; set => this.RaiseAndSetIfChanged(ref _author, value); }

    /// <summary>The package's owners.</summary>
    public string? Company { get => _company; set => this.RaiseAndSetIfChanged(ref _company, value); }

    /// <summary>The image the package embeds as its icon, if any.</summary>
    public byte[]? Icon { get => _icon; set => this.RaiseAndSetIfChanged(ref _icon, value); }

    /// <summary>Whether the package at <see cref="CurrentVersion"/> is on this machine, so that the project's run finds it.</summary>
    public bool IsLoaded
    {
        get => _isLoaded;
        set
        {
            this.RaiseAndSetIfChanged(ref _isLoaded, value);
            this.RaisePropertyChanged(nameof(LoadedIcon));
        }
    }

    /// <summary>The mark of <see cref="IsLoaded"/>; null when the package is not on this machine.</summary>
    public IImage? LoadedIcon => IsLoaded ? LoadedImage.Value : null;

    /// <summary>The version the project depends on; null when it does not.</summary>
    public NuGetVersion? CurrentVersion { get => _currentVersion; set => this.RaiseAndSetIfChanged(ref _currentVersion, value); }

    /// <summary>The versions to choose from, newest first.</summary>
    public IReadOnlyList<NuGetVersion> Versions { get => _versions; set => this.RaiseAndSetIfChanged(ref _versions, value); }

    /// <summary>Whether the project depends on the package.</summary>
    public bool IsCurrentProject { get => _isCurrentProject; set => this.RaiseAndSetIfChanged(ref _isCurrentProject, value); }

    public ReactiveCommand<Unit, Unit> RemoveCommand { get; }
}
