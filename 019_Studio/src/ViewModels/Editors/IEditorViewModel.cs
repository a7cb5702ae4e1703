using System.Reactive;
using BR.Logic;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;

namespace Studio.ViewModels.Editors;

/// <summary>An editor of something of a step, shown in its own window.</summary>
public interface IEditorViewModel
{
    /// <summary>What is edited, as the window's title names it.</summary>
    string Name { get; }

    AbstractStep? Step { get; }

    /// <summary>Whether the editor holds changes that are not on the step yet.</summary>
    bool IsDirty { get; }

    /// <summary>Whether the changes can be put on the step (the step is not read-only).</summary>
    bool CanSave { get; }

    StepPropertyValue? StepPropertyValue { get; }

    ScriptDocumentViewModel? ScriptDocument { get; }

    /// <summary>Puts the changes on the step.</summary>
    ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    /// <summary>Asks whether a window with changes may close; true closes it.</summary>
    Interaction<IEditorViewModel, bool> ClosingEditorInteraction { get; }

    /// <summary>Closes the editor's window without asking.</summary>
    Interaction<Unit, Unit> ForceCloseEditorWindowInteraction { get; }
}
