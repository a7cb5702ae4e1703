using System.Reactive;
using System.Reactive.Linq;
using BR.Logic;
using BR.XPath;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Panels;
using UI.Core;

namespace Studio.ViewModels.Editors;

/// <summary>
/// The editor window of a step's property: it shows the property's editor page, switches the
/// page's mode, and accepts its changes (which closes the window). An expression switches between
/// one expression and code; an XPath between its steps and attributes and its text, and what is
/// edited on one page goes over to the other (a text that does not parse stays on the text page).
/// </summary>
public class PropertyEditorScreenViewModel : ViewModelBase, IScreen, IEditorViewModel
{
    private IEditorViewModel _current;

    public PropertyEditorScreenViewModel(StepPropertyValueEditorViewModel property)
    {
        Editor = new ExpressionPropertyEditorViewModel(property, this);
        if (property.EditorKind == StepPropertyEditorKind.XPath)
        {
            XPathEditor = new XPathPropertyEditorViewModel(property, this);
            _current = XPathEditor;
            SwitchEditorMode = ReactiveCommand.Create(SwitchXPathPage);
        }
        else
        {
            _current = Editor;
            SwitchEditorMode = Editor.CanSwitchToCodeEditor
                ? ReactiveCommand.Create(() => { Editor.IsEditingCode = !Editor.IsEditingCode; })
                : null;
        }

        Router.Navigate.Execute((IRoutableViewModel)_current).Subscribe();

        // The window's title and its closing check follow the page shown.
        this.WhenAnyValue(x => x.Current)
            .Select(page => ((ReactiveObject)page).Changed.Where(e => e.PropertyName == nameof(IsDirty)).Select(_ => page.IsDirty).StartWith(page.IsDirty))
            .Switch()
            .Subscribe(_ => this.RaisePropertyChanged(nameof(IsDirty)));
    }

    public string Name => Current.Name;

    public AbstractStep? Step => Current.Step;

    /// <summary>Whether the page shown holds changes that are not on the step.</summary>
    public bool IsDirty => Current.IsDirty;

    public bool CanSave => Current.CanSave;

    public StepPropertyValue? StepPropertyValue => Current.StepPropertyValue;

    public ScriptDocumentViewModel? ScriptDocument => Current.ScriptDocument;

    /// <summary>Asks whether the window, with changes, may close.</summary>
    public Interaction<IEditorViewModel, bool> ClosingEditorInteraction { get; } = new();

    public Interaction<Unit, Unit> ForceCloseEditorWindowInteraction { get; } = new();

    public RoutingState Router { get; } = new();

    /// <summary>The expression (or XPath text) page.</summary>
    public ExpressionPropertyEditorViewModel Editor { get; }

    /// <summary>The XPath page of an XPath property; null for others.</summary>
    public XPathPropertyEditorViewModel? XPathEditor { get; }

    /// <summary>The page shown.</summary>
    public IEditorViewModel Current
    {
        get => _current;
        private set
        {
            this.RaiseAndSetIfChanged(ref _current, value);
            this.RaisePropertyChanged(nameof(AcceptChangesCommand));
        }
    }

    /// <summary>Switches the page's mode; null when the property has only one.</summary>
    public ReactiveCommand<Unit, Unit>? SwitchEditorMode { get; }

    /// <summary>The shown page's accept command, so that accepting on the page (Ctrl+D) closes the window too.</summary>
    public ReactiveCommand<Unit, Unit> AcceptChangesCommand => Current.AcceptChangesCommand;

    private void SwitchXPathPage()
    {
        if (Current == XPathEditor)
        {
            Editor.Expression = XPathEditor.XPathSettings.XPath;
            Current = Editor;
        }
        else
        {
            if (XPathSettings.TryParse(Editor.Expression, out var message) is not { } parsed)
            {
                Editor.ShowXPathParseError.Handle(message).Catch(Observable.Return(Unit.Default)).Subscribe();
                return;
            }

            XPathEditor!.Load(parsed);
            Current = XPathEditor;
        }

        Router.NavigateAndReset.Execute((IRoutableViewModel)Current).Subscribe();
    }
}
