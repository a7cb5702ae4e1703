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
        IsReadOnly = isReadOnly;
        EditorKind = GetEditorKind(stepPropertyValue);
        if (EditorKind is StepPropertyEditorKind.Enum or StepPropertyEditorKind.FlagsEnum && stepPropertyValue.Value is not Enum)
        {
            // The enum editors show the value the activity starts with until one is chosen.
            stepPropertyValue.SetValue(GetActivityDefault(step, stepPropertyValue), false);
        }

        _expression = stepPropertyValue.Expression ?? stepPropertyValue.ValueRepresentation;
        // Text that is what the property already shows changes nothing.
        AcceptChangesCommand = ReactiveCommand.Create(
            () =>
            {
                if (Expression != (StepPropertyValue.Expression ?? StepPropertyValue.ValueRepresentation))
                {
                    Step.SetPropertyExpression(StepPropertyValue.PropertyName, string.IsNullOrWhiteSpace(Expression) ? null : Expression);
                }
            },
            Observable.Return(!isReadOnly));
    }

    /// <summary>Which editor shows the property.</summary>
    public StepPropertyEditorKind EditorKind { get; }

    /// <summary>The contract of the view that edits the property in the properties panel; null for the expression editor.</summary>
    public string? ViewContract => EditorKind switch
    {
        StepPropertyEditorKind.Enum => "EnumStepPropertyView",
        StepPropertyEditorKind.FlagsEnum => "MultipleEnumStepPropertyView",
        _ => null
    };

    public bool IsReadOnly { get; }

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

    /// <summary>Puts a captured key combination on the step as the property's value, in place of an expression.</summary>
    public void SetHotkey(BR.Core.HotkeyArguments hotkey)
    {
        if (!string.IsNullOrWhiteSpace(StepPropertyValue.Expression))
        {
            Step.SetPropertyExpression(StepPropertyValue.PropertyName, null);
        }

        Step.SetPropertyValue(StepPropertyValue.PropertyName, hotkey);
        Expression = StepPropertyValue.ValueRepresentation;
    }

    private static StepPropertyEditorKind GetEditorKind(StepPropertyValue value)
    {
        var type = value.Property.Type;
        if (value.Property.IsIn && type == typeof(BR.Core.HotkeyArguments))
        {
            return StepPropertyEditorKind.Hotkey;
        }

        if (value.Property.IsIn && type.IsEnum)
        {
            return type.IsDefined(typeof(FlagsAttribute), false) ? StepPropertyEditorKind.FlagsEnum : StepPropertyEditorKind.Enum;
        }

        return value.XPathSettings is not null ? StepPropertyEditorKind.XPath : StepPropertyEditorKind.Expression;
    }

    private static object GetActivityDefault(AbstractStep step, StepPropertyValue value)
    {
        var type = value.Property.Type;
        if (step is ExecutableStep executable
            && executable.ActivityType.GetProperty(value.PropertyName) is { } property
            && property.GetValue(Activator.CreateInstance(executable.ActivityType)) is Enum byDefault)
        {
            return byDefault;
        }

        return Enum.ToObject(type, 0);
    }
}

/// <summary>The editors of a step's property.</summary>
public enum StepPropertyEditorKind
{
    /// <summary>A C# expression (or, for an output, the variable that receives it).</summary>
    Expression,

    /// <summary>One member of an enumeration.</summary>
    Enum,

    /// <summary>Members of a [Flags] enumeration.</summary>
    FlagsEnum,

    /// <summary>An XPath, edited by its attributes.</summary>
    XPath,

    /// <summary>A key combination, captured from the keys the user presses.</summary>
    Hotkey
}
