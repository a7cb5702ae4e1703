using BR.NuGet;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools.DependencyManager;

/// <summary>A package source of the NuGet source editor; a frozen one (the suite's own) can't be changed.</summary>
public class NugetSourceViewModel : ViewModelBase
{
    private string _name;
    private string _source;
    private bool _isEnabled;

    public NugetSourceViewModel(NugetSource source)
    {
        _name = source.Name;
        _source = source.Source;
        _isEnabled = source.IsEnabled;
        IsFrozen = source.IsFrozen;
    }

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    /// <summary>The feed's address or a local folder.</summary>
    public string Source { get => _source; set => this.RaiseAndSetIfChanged(ref _source, value); }

    public bool IsEnabled { get => _isEnabled; set => this.RaiseAndSetIfChanged(ref _isEnabled, value); }

    public bool IsFrozen { get; }

    public bool IsEditable => !IsFrozen;

    public NugetSource ToSource() => new(Name.Trim(), Source.Trim(), IsEnabled, IsFrozen);
}
