using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools;

/// <summary>The rename dialog of a script file: the new name, without its extension.</summary>
public class RenameFileViewModel : ViewModelBase
{
    private string _name;

    public RenameFileViewModel(string name)
    {
        _name = name;
        Rename = ReactiveCommand.Create(() => { }, this.WhenAnyValue(x => x.Name)
            .Select(n => !string.IsNullOrWhiteSpace(n) && n.IndexOfAny(Path.GetInvalidFileNameChars()) < 0));
    }

    public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

    /// <summary>Accepts the name; the dialog closes with true.</summary>
    public ReactiveCommand<Unit, Unit> Rename { get; }
}
