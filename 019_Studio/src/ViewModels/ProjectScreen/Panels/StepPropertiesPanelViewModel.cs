using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Linq;
using BR.Logic;
using ReactiveUI;
using Splat;
using Studio.Core;
using Studio.ViewModels.Editors;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>
/// The properties of the selected step: one editor for each property the step's option uses,
/// while exactly one step is selected in the active document.
/// </summary>
public class StepPropertiesPanelViewModel : ViewModelBase
{
    private ScriptDocumentViewModel? _document;
    private AbstractStep? _step;
    private IReadOnlyList<StepPropertyValueEditorViewModel> _properties = Array.Empty<StepPropertyValueEditorViewModel>();

    public StepPropertiesPanelViewModel()
    {
        this.WhenAnyValue(x => x.Document)
            .Select(document => document is null
                ? Observable.Return<(ScriptDocumentViewModel?, AbstractStep?)>((null, null))
                : Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        h => document.EditableSteps.CollectionChanged += h,
                        h => document.EditableSteps.CollectionChanged -= h)
                    .Select(_ => Unit.Default)
                    .StartWith(Unit.Default)
                    .Select(_ => ((ScriptDocumentViewModel?)document, document.EditableSteps.Count == 1 ? document.EditableSteps[0] : null)))
            .Switch()
            .DistinctUntilChanged()
            .Select(selection => Observable.FromAsync(() => CreateEditorsAsync(selection.Item1, selection.Item2)))
            .Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(editors =>
            {
                Step = editors.Step;
                Properties = editors.Properties;
            });

        EditProperty = ReactiveCommand.CreateFromObservable<StepPropertyValueEditorViewModel, Unit>(
            property => ShowPropertyEditor.Handle(new PropertyEditorScreenViewModel(property)));
        CaptureHotkey = ReactiveCommand.CreateFromObservable<StepPropertyValueEditorViewModel, Unit>(
            property => ReadHotkey.Handle(Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Where(hotkey => hotkey is { HasValue: true, Key.Length: > 0 })
                .Do(hotkey => property.SetHotkey(hotkey!))
                .Select(_ => Unit.Default)
                .DefaultIfEmpty(Unit.Default),
            this.WhenAnyValue(x => x.Step).Select(step => step is not null));
    }

    /// <summary>The active script document.</summary>
    public ScriptDocumentViewModel? Document
    {
        get => _document;
        set => this.RaiseAndSetIfChanged(ref _document, value);
    }

    /// <summary>The step whose properties are shown; null unless exactly one step is selected.</summary>
    public AbstractStep? Step
    {
        get => _step;
        private set => this.RaiseAndSetIfChanged(ref _step, value);
    }

    /// <summary>The editors of the step's properties, in the activity's order.</summary>
    public IReadOnlyList<StepPropertyValueEditorViewModel> Properties
    {
        get => _properties;
        private set => this.RaiseAndSetIfChanged(ref _properties, value);
    }

    /// <summary>Opens a property's expression in the editor window.</summary>
    public ReactiveCommand<StepPropertyValueEditorViewModel, Unit> EditProperty { get; }

    /// <summary>Shows the editor window; it completes when the window closes.</summary>
    public Interaction<PropertyEditorScreenViewModel, Unit> ShowPropertyEditor { get; } = new();

    /// <summary>Captures a key combination into a hotkey property.</summary>
    public ReactiveCommand<StepPropertyValueEditorViewModel, Unit> CaptureHotkey { get; }

    /// <summary>Shows the hotkey reader; it answers the combination read (applied or not), or null.</summary>
    public Interaction<Unit, BR.Core.HotkeyArguments?> ReadHotkey { get; } = new();

    private static async Task<(AbstractStep? Step, IReadOnlyList<StepPropertyValueEditorViewModel> Properties)> CreateEditorsAsync(
        ScriptDocumentViewModel? document, AbstractStep? step)
    {
        if (document is null || step is null)
        {
            return (null, Array.Empty<StepPropertyValueEditorViewModel>());
        }

        var context = await document.ContextManager.GetStepContextAsync(step, false);
        var options = Locator.Current.GetService<IStudioPlatformOptions>() ?? new AvaloniaStudioPlatformOptions();
        return (step, step.PropertyValues
                          .Where(value => value.Property.IsUsedIn(step.SelectedOptionId))
                          .Select(value => new StepPropertyValueEditorViewModel(value, step, document, context, false, options))
                          .ToList());
    }
}

/// <summary>The active script's parameters.</summary>
public class ScriptParametersPanelViewModel : ViewModelBase
{
    private static readonly Lazy<IReadOnlyList<Type>> _allTypes = new(FindAllTypes);

    private ScriptDocumentViewModel? _document;
    private IReadOnlyList<Parameter> _parameters = Array.Empty<Parameter>();

    public ScriptParametersPanelViewModel()
    {
        this.WhenAnyValue(x => x.Document)
            .Select(document => (IReadOnlyList<Parameter>?)document?.Script.Parameters ?? Array.Empty<Parameter>())
            .Subscribe(parameters =>
            {
                Parameters = parameters;
                this.RaisePropertyChanged(nameof(ParametersCount));
            });
    }

    /// <summary>The active script document.</summary>
    public ScriptDocumentViewModel? Document
    {
        get => _document;
        set => this.RaiseAndSetIfChanged(ref _document, value);
    }

    /// <summary>The script's parameters (and variables), as the script holds them.</summary>
    public IReadOnlyList<Parameter> Parameters
    {
        get => _parameters;
        private set => this.RaiseAndSetIfChanged(ref _parameters, value);
    }

    public int ParametersCount => Parameters.Count;

    /// <summary>The types a parameter can be given in the type browser: the public types of the loaded assemblies, by full name.</summary>
    public static IReadOnlyList<Type> AllTypes => _allTypes.Value;

    private static IReadOnlyList<Type> FindAllTypes()
        => AppDomain.CurrentDomain.GetAssemblies()
                    .Where(assembly => !assembly.IsDynamic)
                    .SelectMany(assembly =>
                    {
                        try
                        {
                            return assembly.GetExportedTypes();
                        }
                        catch (Exception)
                        {
                            return Type.EmptyTypes; // an assembly whose references are missing offers none
                        }
                    })
                    .Where(type => !type.IsNested && !type.IsPointer && !type.IsByRefLike && type.FullName is not null)
                    .DistinctBy(type => type.FullName)
                    .OrderBy(type => type.FullName, StringComparer.Ordinal)
                    .ToList();
}
