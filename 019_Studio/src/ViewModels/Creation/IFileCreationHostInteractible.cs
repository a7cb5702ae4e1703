using ReactiveUI;

namespace Studio.ViewModels.Creation;

/// <summary>A view model that opens the file creation wizard; its view shows the wizard's window.</summary>
public interface IFileCreationHostInteractible
{
    /// <summary>Shows the wizard; answers true when a file was created.</summary>
    Interaction<FileCreationHostViewModel, bool> ShowFileCreationDialogInteraction { get; }
}
