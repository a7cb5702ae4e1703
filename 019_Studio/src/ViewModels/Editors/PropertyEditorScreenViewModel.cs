using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.Core;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The editor window of a step's property: it shows the property's editor page, switches it
/// between expression and code, and accepts its changes (which closes the window).
/// </summary>
public class PropertyEditorScreenViewModel : ViewModelBase, IScreen
{
    public PropertyEditorScreenViewModel(StepPropertyValueEditorViewModel property)
    {
        Editor = new ExpressionPropertyEditorViewModel(property, this);
        Router.Navigate.Execute(Editor).Subscribe();
        SwitchEditorMode = Editor.CanSwitchToCodeEditor
            ? ReactiveCommand.Create(() => { Editor.IsEditingCode = !Editor.IsEditingCode; })
            : null;
    }

    public RoutingState Router { get; } = new();

    /// <summary>The page shown.</summary>
    public ExpressionPropertyEditorViewModel Editor { get; }

    /// <summary>Switches the page between expression and code; null when the property has only one mode.</summary>
    public ReactiveCommand<Unit, Unit>? SwitchEditorMode { get; }

    /// <summary>The page's accept command, so that accepting on the page (Ctrl+D) closes the window too.</summary>
    public ReactiveCommand<Unit, Unit> AcceptChangesCommand => Editor.AcceptChangesCommand;
}
