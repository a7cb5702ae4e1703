using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using BR.Logic;
using ReactiveUI;
using Studio.Core;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The editor of one property of a step: its value as a C# expression, with the variables of the
/// step's context. Accepting it sets the expression on the step; an empty one clears it, so the
/// fixed value counts again.
/// </summary>
public class StepPropertyValueEditorViewModel : ViewModelBase
{
    private string? _expression;

    public StepPropertyValueEditorViewModel(StepPropertyValue stepPropertyValue, AbstractStep step, ScriptDocumentViewModel scriptDocument,
        Context scriptContext, bool isReadOnly, IStudioPlatformOptions platformOptions)
    {
        StepPropertyValue = stepPropertyValue;
        Step = step;
        ScriptDocument = scriptDocument;
        ScriptContext = scriptContext;
        PlatformOptions = platformOptions;
        _expression = stepPropertyValue.Expression ?? stepPropertyValue.ValueRepresentation;
        AcceptChangesCommand = ReactiveCommand.Create(
            () => Step.SetPropertyExpression(StepPropertyValue.PropertyName, string.IsNullOrWhiteSpace(Expression) ? null : Expression),
            Observable.Return(!isReadOnly));
    }

    public StepPropertyValue StepPropertyValue { get; }

    public AbstractStep Step { get; }

    public ScriptDocumentViewModel ScriptDocument { get; }

    public Context ScriptContext { get; }

    public IStudioPlatformOptions PlatformOptions { get; }

    /// <summary>The editor window's title: the property, the script and the step's number.</summary>
    public string Title => string.Format(Localization.UIElements.EditorWindow_Title_Template,
        string.Empty, StepPropertyValue.Property.ScreenName, ScriptDocument.Name, Step.GlobalIndex);

    public string? Expression
    {
        get => _expression;
        set => this.RaiseAndSetIfChanged(ref _expression, value);
    }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }
}
