using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using BR.Logic;
using BR.XPath;
using CodeContractor.Exceptions;
using ReactiveUI;
using Studio.Interactions;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.Core;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The editor window's page for one property of a step: its C# expression, as one expression or
/// as code (statements that <c>return</c> the value), or its XPath. Accepting checks the text
/// first: an expression that does not compile, or an XPath that does not parse, is reported and
/// stays in the editor.
/// </summary>
public class ExpressionPropertyEditorViewModel : ViewModelBase, IEditorViewModel, IRoutableViewModel
{
    private readonly StepPropertyValueEditorViewModel _source;
    private string _originalExpression;
    private string _expression;
    private bool _isEditingCode;
    private string? _compilationError;

    public ExpressionPropertyEditorViewModel(StepPropertyValueEditorViewModel source, IScreen hostScreen)
    {
        _source = source;
        HostScreen = hostScreen;
        _originalExpression = IsXPath ? source.StepPropertyValue.XPathSettings!.XPath : source.Expression ?? string.Empty;
        _expression = _originalExpression;
        _isEditingCode = CanSwitchToCodeEditor && _expression.Contains(';');

        AcceptChangesCommand = ReactiveCommand.Create(Accept, Observable.Return(CanSave));
        // An XPath that does not parse has told the user itself.
        AcceptChangesCommand.ThrownExceptions
            .Where(e => e is not FormatException)
            .SelectMany(e => MessageInteractions.UnhandledObservableError.Handle(e.Message).Catch(Observable.Return(Unit.Default)))
            .Subscribe();

        // Switching the mode rewrites the text for it and tells the user what the mode means.
        this.WhenAnyValue(x => x.IsEditingCode)
            .Skip(1)
            .Do(isCode => Expression = isCode ? ToCode(Expression) : ToExpression(Expression))
            .SelectMany(isCode => (isCode ? ShowCodeEditorMessage : ShowExpressionEditorMessage).Handle(Unit.Default)
                .Catch(Observable.Return(Unit.Default)))
            .Subscribe();
    }

    public string? UrlPathSegment => "expression";

    public IScreen HostScreen { get; }

    public string Name => StepPropertyValue.Property.ScreenName;

    public AbstractStep Step => _source.Step;

    AbstractStep? IEditorViewModel.Step => Step;

    public StepPropertyValue StepPropertyValue => _source.StepPropertyValue;

    StepPropertyValue? IEditorViewModel.StepPropertyValue => StepPropertyValue;

    public ScriptDocumentViewModel ScriptDocument => _source.ScriptDocument;

    ScriptDocumentViewModel? IEditorViewModel.ScriptDocument => ScriptDocument;

    /// <summary>The variables the expression can use: those of the step's context.</summary>
    public Context ScriptContext => _source.ScriptContext;

    public bool IsDirty => Expression != _originalExpression;

    public bool CanSave => !_source.IsReadOnly;

    /// <summary>Whether the text is the property's XPath rather than an expression.</summary>
    public bool IsXPath => _source.EditorKind == StepPropertyEditorKind.XPath;

    /// <summary>Only an input's C# expression can be written as code; an output names a variable, and an XPath is no code.</summary>
    public bool CanSwitchToCodeEditor => StepPropertyValue.Property.IsIn && !IsXPath;

    public bool IsEditingCode
    {
        get => _isEditingCode;
        set => this.RaiseAndSetIfChanged(ref _isEditingCode, value && CanSwitchToCodeEditor);
    }

    public string Expression
    {
        get => _expression;
        set
        {
            this.RaiseAndSetIfChanged(ref _expression, value ?? string.Empty);
            this.RaisePropertyChanged(nameof(IsDirty));
        }
    }

    /// <summary>The compiler's errors of the last accepted text; null when it compiled.</summary>
    public string? CompilationError
    {
        get => _compilationError;
        private set => this.RaiseAndSetIfChanged(ref _compilationError, value);
    }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public Interaction<Unit, Unit> ShowCodeEditorMessage { get; } = new();

    public Interaction<Unit, Unit> ShowExpressionEditorMessage { get; } = new();

    /// <summary>Tells why the XPath does not parse.</summary>
    public Interaction<string, Unit> ShowXPathParseError { get; } = new();

    public Interaction<IEditorViewModel, bool> ClosingEditorInteraction { get; } = new();

    public Interaction<Unit, Unit> ForceCloseEditorWindowInteraction { get; } = new();

    private void Accept()
    {
        if (IsXPath)
        {
            if (XPathSettings.TryParse(Expression, out var message) is not { } parsed)
            {
                ShowXPathParseError.Handle(message).Catch(Observable.Return(Unit.Default)).Subscribe();
                throw new FormatException(message);
            }

            if (StepPropertyValue.XPathSettings?.ScreenShotBase64 is { } screenShot)
            {
                parsed.SetScreenShotBase64(screenShot);
            }

            Step.SetPropertyXPathSettings(StepPropertyValue.PropertyName, parsed);
            MarkClean();
            return;
        }

        if (StepPropertyValue.Property.IsIn && !string.IsNullOrWhiteSpace(Expression))
        {
            try
            {
                Coder.CheckExpression(Expression, ScriptDocument.Script.AllNamespaces, ScriptContext);
                CompilationError = null;
            }
            catch (CompilationException e)
            {
                CompilationError = e.Message;
                throw;
            }
        }

        _source.Expression = Expression;
        _source.AcceptChangesCommand.Execute().Subscribe();
        MarkClean();
    }

    /// <summary>What is on the step now is what the editor started from.</summary>
    private void MarkClean()
    {
        _originalExpression = Expression;
        this.RaisePropertyChanged(nameof(IsDirty));
    }

    /// <summary>An expression as code: a statement that returns it.</summary>
    private static string ToCode(string expression)
        => string.IsNullOrWhiteSpace(expression) || expression.Contains(';') ? expression : $"return {expression.Trim()};";

    /// <summary>Code that only returns an expression, as that expression; other code stays as it is.</summary>
    private static string ToExpression(string code)
    {
        var text = code.Trim();
        if (text.StartsWith("return ", StringComparison.Ordinal) && text.EndsWith(';') && text.IndexOf(';') == text.Length - 1)
        {
            return text["return ".Length..^1].Trim();
        }

        return code;
    }
}
