using System.Reactive;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.Creation;

/// <summary>
/// The file creation wizard: its pages are shown through <see cref="Router"/>.
/// </summary>
public class FileCreationHostViewModel : ViewModelBase, IScreen
{
    public RoutingState Router { get; } = new();

    /// <summary>Asks for a folder; answers null when none is chosen.</summary>
    public Interaction<Unit, string?> SelectDirectoryInteraction { get; } = new();
}
