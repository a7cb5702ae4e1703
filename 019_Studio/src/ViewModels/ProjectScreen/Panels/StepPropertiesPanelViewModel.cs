using System.Collections.ObjectModel;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

/// <summary>The properties of the selected step.</summary>
public class StepPropertiesPanelViewModel : ViewModelBase
{
    private ScriptDocumentViewModel? _document;

    /// <summary>The active script document.</summary>
    public ScriptDocumentViewModel? Document
    {
        get => _document;
        set => this.RaiseAndSetIfChanged(ref _document, value);
    }
}

/// <summary>The active script's parameters.</summary>
public class ScriptParametersPanelViewModel : ViewModelBase
{
    private ScriptDocumentViewModel? _document;

    /// <summary>The active script document.</summary>
    public ScriptDocumentViewModel? Document
    {
        get => _document;
        set => this.RaiseAndSetIfChanged(ref _document, value);
    }

    public int ParametersCount => 0;
}
