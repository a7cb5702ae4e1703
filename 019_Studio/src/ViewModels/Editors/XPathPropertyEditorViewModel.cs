using System.Reactive;
using System.Reactive.Linq;
using BR.Engine;
using BR.Logic;
using BR.XPath;
using BR.XPath.Errors;
using CodeContractor.Exceptions;
using Newtonsoft.Json;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.Core;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The editor window's page for a property's XPath, step by step: each step can be switched off,
/// and each attribute's value is text or a C# expression. An expression that does not compile in
/// the step's context is an error of its attribute (<see cref="ContextAnalyzeErrors"/>), and the
/// XPath can be accepted only without errors. The page edits a copy; accepting puts it on the step.
/// </summary>
public class XPathPropertyEditorViewModel : ViewModelBase, IEditorViewModel, IRoutableViewModel
{
    private readonly StepPropertyValueEditorViewModel _source;
    private readonly string _originalXPath;
    private XPathSettings _xPathSettings = new();
    private XPathNode? _selectedNode;
    private IReadOnlyList<XPathAttributeError> _contextAnalyzeErrors = Array.Empty<XPathAttributeError>();
    private bool _isDirty;
    private IDisposable? _settingsChanges;

    public XPathPropertyEditorViewModel(StepPropertyValueEditorViewModel source, IScreen hostScreen)
    {
        _source = source;
        HostScreen = hostScreen;
        _originalXPath = source.StepPropertyValue.XPathSettings?.XPath ?? string.Empty;
        Load(source.StepPropertyValue.XPathSettings ?? new XPathSettings());
        _isDirty = false;

        AcceptChangesCommand = ReactiveCommand.Create(
            () =>
            {
                Step.SetPropertyXPathSettings(StepPropertyValue.PropertyName, XPathSettings);
                IsDirty = false;
            },
            this.WhenAnyValue(x => x.ContextAnalyzeErrors).Select(errors => CanSave && errors.Count == 0));
    }

    public string? UrlPathSegment => "xpath";

    public IScreen HostScreen { get; }

    public string Name => StepPropertyValue.Property.ScreenName;

    public AbstractStep Step => _source.Step;

    AbstractStep? IEditorViewModel.Step => Step;

    public StepPropertyValue StepPropertyValue => _source.StepPropertyValue;

    StepPropertyValue? IEditorViewModel.StepPropertyValue => StepPropertyValue;

    public ScriptDocumentViewModel ScriptDocument => _source.ScriptDocument;

    ScriptDocumentViewModel? IEditorViewModel.ScriptDocument => ScriptDocument;

    public Context ScriptContext => _source.ScriptContext;

    public bool CanSave => !_source.IsReadOnly;

    public bool IsDirty
    {
        get => _isDirty;
        private set => this.RaiseAndSetIfChanged(ref _isDirty, value);
    }

    /// <summary>The XPath being edited (a copy of the step's).</summary>
    public XPathSettings XPathSettings
    {
        get => _xPathSettings;
        private set => this.RaiseAndSetIfChanged(ref _xPathSettings, value);
    }

    /// <summary>The step of the XPath whose attributes are shown.</summary>
    public XPathNode? SelectedNode
    {
        get => _selectedNode;
        set => this.RaiseAndSetIfChanged(ref _selectedNode, value);
    }

    /// <summary>The attributes whose C# expression does not compile, each with the compiler's message.</summary>
    public IReadOnlyList<XPathAttributeError> ContextAnalyzeErrors
    {
        get => _contextAnalyzeErrors;
        private set => this.RaiseAndSetIfChanged(ref _contextAnalyzeErrors, value);
    }

    public ReactiveCommand<Unit, Unit> AcceptChangesCommand { get; }

    public Interaction<IEditorViewModel, bool> ClosingEditorInteraction { get; } = new();

    public Interaction<Unit, Unit> ForceCloseEditorWindowInteraction { get; } = new();

    /// <summary>Edits a copy of <paramref name="settings"/> from now on (the text page hands over what it parsed).</summary>
    public void Load(XPathSettings settings)
    {
        _settingsChanges?.Dispose();
        XPathSettings = JsonConvert.DeserializeObject<XPathSettings>(JsonConvert.SerializeObject(settings))!;
        if (XPathSettings.ScreenShotBase64 is null && StepPropertyValue.XPathSettings?.ScreenShotBase64 is { } screenShot)
        {
            XPathSettings.SetScreenShotBase64(screenShot); // a parsed text has none of its own
        }

        SelectedNode = XPathSettings.Nodes.LastOrDefault();
        ContextAnalyzeErrors = Analyze();
        IsDirty = XPathSettings.XPath != _originalXPath;
        _settingsChanges = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                h => XPathSettings.PropertyChanged += h, h => XPathSettings.PropertyChanged -= h)
            .Subscribe(_ =>
            {
                ContextAnalyzeErrors = Analyze();
                IsDirty = true;
            });
    }

    private IReadOnlyList<XPathAttributeError> Analyze()
    {
        var errors = new List<XPathAttributeError>();
        foreach (var attribute in XPathSettings.Nodes.Where(n => n.IsEnabled).SelectMany(n => n.Attributes).Where(a => a.IsCSharpExpression))
        {
            try
            {
                Coder.CheckExpression(attribute.Value, ScriptDocument.Script.AllNamespaces, ScriptContext);
            }
            catch (CompilationException e)
            {
                errors.Add(new XPathAttributeError(attribute, e.Message));
            }
        }

        return errors;
    }
}
