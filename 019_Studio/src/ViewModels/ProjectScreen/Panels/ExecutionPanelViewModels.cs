using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BR;
using BR.Engine;
using BR.Logic;
using BR.Logic.Scripting.Base;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

// The panels of a run: its log, the breakpoints, and the variables and watched expressions of a
// paused run.

/// <summary>The log of the runs.</summary>
public class LogPanelViewModel : ViewModelBase
{
    public LogPanelViewModel()
    {
        Clear = ReactiveCommand.Create(() => Items.Clear(), this.WhenAnyValue(x => x.Items.Count).Select(count => count > 0));
    }

    public ObservableCollection<LogItemViewModel> Items { get; } = new();

    public ReactiveCommand<Unit, Unit> Clear { get; }

    /// <summary>Adds a line that <paramref name="step"/> logged, or, without a step, one of the run itself.</summary>
    public void Add(AbstractStep? step, string message) => Items.Add(new LogItemViewModel(DateTime.Now, step, message));

    /// <summary>Shows a line's step in its document.</summary>
    public ReactiveCommand<AbstractStep, Unit>? NavigateToStep { get; set; }
}

/// <summary>A line of the log.</summary>
public class LogItemViewModel(DateTime time, AbstractStep? step, string message)
{
    public DateTime Time { get; } = time;

    /// <summary>The step that logged the line; null for a line of the run itself.</summary>
    public AbstractStep? Step { get; } = step;

    /// <summary>The step's number in its script, or empty.</summary>
    public string StepIndex => Step is null ? string.Empty : Step.GlobalIndex.ToString();

    public string Message { get; } = message;
}

/// <summary>The breakpoints of the open scripts.</summary>
public class BreakpointsPanelViewModel : ViewModelBase
{
    private IEnumerable<ScriptDocumentViewModel> _documents = Array.Empty<ScriptDocumentViewModel>();

    public BreakpointsPanelViewModel()
    {
        Breakpoints.CollectionChanged += (_, _) => this.RaisePropertyChanged(nameof(BreakpointsCount));
        RemoveAll = ReactiveCommand.Create(
            () =>
            {
                foreach (var breakpoint in Breakpoints.ToList())
                {
                    breakpoint.Step.HaveBreakPoint = false;
                }

                Refresh();
            },
            this.WhenAnyValue(x => x.BreakpointsCount).Select(count => count > 0));
    }

    public int BreakpointsCount => Breakpoints.Count;

    public ObservableCollection<BreakpointViewModel> Breakpoints { get; } = new();

    /// <summary>Shows a breakpoint's step in its document.</summary>
    public ReactiveCommand<AbstractStep, Unit>? NavigateToStep { get; set; }

    public ReactiveCommand<Unit, Unit> RemoveAll { get; }

    /// <summary>The open script documents, whose breakpoints are listed.</summary>
    public IEnumerable<ScriptDocumentViewModel> Documents
    {
        get => _documents;
        set
        {
            _documents = value;
            Refresh();
        }
    }

    /// <summary>Lists the breakpoints of <see cref="Documents"/> again.</summary>
    public void Refresh()
    {
        Breakpoints.Clear();
        foreach (var document in Documents)
        {
            foreach (var step in new ScriptWalker(document.Script).AllSteps.Where(s => s.HaveBreakPoint))
            {
                Breakpoints.Add(new BreakpointViewModel(this, document, step));
            }
        }
    }
}

/// <summary>A step with a breakpoint.</summary>
public class BreakpointViewModel
{
    public BreakpointViewModel(BreakpointsPanelViewModel panel, ScriptDocumentViewModel document, AbstractStep step)
    {
        Document = document;
        Step = step;
        Remove = ReactiveCommand.Create(() =>
        {
            Step.HaveBreakPoint = false;
            panel.Refresh();
        });
    }

    public ScriptDocumentViewModel Document { get; }

    public AbstractStep Step { get; }

    /// <summary>The step as the breakpoints panel shows it: its number and its text.</summary>
    public string StepRepresentation => $"{Step.GlobalIndex}. {Step.Representation}";

    public ReactiveCommand<Unit, Unit> Remove { get; }
}

/// <summary>The variables of a paused run; shown while a run is paused.</summary>
public class ContextVariablesPanelViewModel : ViewModelBase
{
    private bool _isValid;

    public bool IsValid
    {
        get => _isValid;
        private set => this.RaiseAndSetIfChanged(ref _isValid, value);
    }

    public ObservableCollection<ContextVariableViewModel> Variables { get; } = new();

    /// <summary>The paused run's variables, against which a value set is evaluated.</summary>
    public Context Context { get; private set; } = new();

    /// <summary>The namespaces of the paused run's script.</summary>
    public IEnumerable<string>? Namespaces { get; private set; }

    /// <summary>Asks the view to open the object browser on a variable's value.</summary>
    public Interaction<ContextVariableViewModel, Unit> ShowObjectExporer { get; } = new();

    /// <summary>Shows the variables of a paused run; a value set there, here or by the view, shows at once.</summary>
    public void Show(Context context, IEnumerable<string>? namespaces)
    {
        Context.VariableSet -= OnVariableSet;
        Context = context;
        Context.VariableSet += OnVariableSet;
        Namespaces = namespaces;
        Variables.Clear();
        foreach (var variable in context.Variables.OrderBy(v => v.Name))
        {
            Variables.Add(new ContextVariableViewModel(this, variable));
        }

        IsValid = true;
    }

    /// <summary>Hides the variables: the run goes on or has ended.</summary>
    public void Clear()
    {
        IsValid = false;
        Variables.Clear();
        Context.VariableSet -= OnVariableSet;
        Context = new Context();
        Namespaces = null;
    }

    private void OnVariableSet(object? sender, ContextVariable variable)
    {
        foreach (var item in Variables.Where(v => v.Name == variable.Name))
        {
            item.RaisePropertyChanged(nameof(ContextVariableViewModel.Value));
        }
    }
}

/// <summary>A variable of a paused run.</summary>
public class ContextVariableViewModel : ReactiveObject
{
    private readonly ContextVariablesPanelViewModel _panel;
    private readonly ContextVariable _variable;

    public ContextVariableViewModel(ContextVariablesPanelViewModel panel, ContextVariable variable)
    {
        _panel = panel;
        _variable = variable;
        ExploreValue = ReactiveCommand.CreateFromObservable(
            () => _panel.ShowObjectExporer.Handle(this),
            this.WhenAnyValue(x => x.Value).Select(value => value is not null));
    }

    public string Name => _variable.Name;

    public Type Type => _variable.Type;

    public string TypeRepresentation => Type.Representation();

    /// <summary>
    /// The variable's value. A text set here is a C# expression: the variable takes its value,
    /// evaluated against the run's variables; one that does not compile throws
    /// <see cref="CodeContractor.Exceptions.CompilationException"/>.
    /// </summary>
    public object? Value
    {
        get => _variable.Value;
        set => Coder.ExecuteExpression(Name + " = " + value, _panel.Namespaces, _panel.Context);
    }

    /// <summary>Opens the object browser on the value; there is none to open for null.</summary>
    public ReactiveCommand<Unit, Unit> ExploreValue { get; }
}

/// <summary>The watched expressions of a paused run; shown while a run is paused.</summary>
public class WatchPanelViewModel : ViewModelBase
{
    private bool _isValid;
    private string _newExpression = string.Empty;
    private Context? _context;
    private IEnumerable<string>? _namespaces;

    public WatchPanelViewModel()
    {
        AddItem = ReactiveCommand.Create(
            () =>
            {
                var item = new WatchItemViewModel(this, NewExpression.Trim());
                Items.Add(item);
                NewExpression = string.Empty;
                Evaluate(item);
            },
            this.WhenAnyValue(x => x.NewExpression).Select(text => !string.IsNullOrWhiteSpace(text)));
    }

    public bool IsValid
    {
        get => _isValid;
        private set => this.RaiseAndSetIfChanged(ref _isValid, value);
    }

    public ObservableCollection<WatchItemViewModel> Items { get; } = new();

    /// <summary>The expression <see cref="AddItem"/> adds.</summary>
    public string NewExpression
    {
        get => _newExpression;
        set => this.RaiseAndSetIfChanged(ref _newExpression, value);
    }

    public ReactiveCommand<Unit, Unit> AddItem { get; }

    /// <summary>Evaluates the expressions against the variables of a paused run.</summary>
    public void Show(Context context, IEnumerable<string>? namespaces)
    {
        _context = context;
        _namespaces = namespaces;
        foreach (var item in Items)
        {
            Evaluate(item);
        }

        IsValid = true;
    }

    /// <summary>Hides the values: the run goes on or has ended. The expressions stay.</summary>
    public void Clear()
    {
        IsValid = false;
        _context = null;
        _namespaces = null;
    }

    internal void Evaluate(WatchItemViewModel item)
    {
        if (_context is null)
        {
            item.SetResult(null, null);
            return;
        }

        try
        {
            item.SetResult(Coder.ExecuteExpression(item.Expression, _namespaces, _context), null);
        }
        catch (Exception e)
        {
            item.SetResult(null, e.Message);
        }
    }
}

/// <summary>A watched expression and its value in the paused run.</summary>
public class WatchItemViewModel : ReactiveObject
{
    private object? _value;
    private string? _error;

    public WatchItemViewModel(WatchPanelViewModel panel, string expression)
    {
        Expression = expression;
        Remove = ReactiveCommand.Create(() => { panel.Items.Remove(this); });
    }

    public string Expression { get; }

    public object? Value
    {
        get => _value;
        private set => this.RaiseAndSetIfChanged(ref _value, value);
    }

    /// <summary>The value's type, or empty when there is no value.</summary>
    public string TypeRepresentation => Value?.GetType().Representation() ?? string.Empty;

    /// <summary>Why the expression has no value: it does not compile or it threw.</summary>
    public string? Error
    {
        get => _error;
        private set => this.RaiseAndSetIfChanged(ref _error, value);
    }

    public ReactiveCommand<Unit, Unit> Remove { get; }

    internal void SetResult(object? value, string? error)
    {
        Value = value;
        Error = error;
        this.RaisePropertyChanged(nameof(TypeRepresentation));
    }
}
