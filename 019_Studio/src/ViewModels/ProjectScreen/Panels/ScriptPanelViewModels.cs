using System.Collections.ObjectModel;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

// The project screen's dock panels, each shown through the view registered for it. The screen
// reads the counts below for the panels' titles; the script editor fills them.

/// <summary>The steps of the step libraries, to drag into a script.</summary>
public class ActivityPanelViewModel : ViewModelBase
{
}

/// <summary>The files of the open project; with none open, it offers to create one.</summary>
public class ProjectTreePanelViewModel : ViewModelBase
{
}

/// <summary>The properties of the selected step.</summary>
public class StepPropertiesPanelViewModel : ViewModelBase
{
}

/// <summary>The variables the active script's steps can use.</summary>
public class VariablesPanelViewModel : ViewModelBase
{
    public ObservableCollection<object> Variables { get; } = new();
}

/// <summary>The namespaces of the active script's expressions.</summary>
public class NamespacesPanelViewModel : ViewModelBase
{
}

/// <summary>The active script's parameters.</summary>
public class ScriptParametersPanelViewModel : ViewModelBase
{
    public int ParametersCount => 0;
}

/// <summary>The user's own variables.</summary>
public class UserVariablesViewModel : ViewModelBase
{
    public ObservableCollection<object> UserVariables { get; } = new();
}

/// <summary>The errors and warnings of the last analysis or run.</summary>
public class ErrorPanelViewModel : ViewModelBase
{
    public ObservableCollection<object> Exceptions { get; } = new();
}

/// <summary>The log of the runs.</summary>
public class LogPanelViewModel : ViewModelBase
{
}

/// <summary>The breakpoints of the project's scripts.</summary>
public class BreakpointsPanelViewModel : ViewModelBase
{
    public int BreakpointsCount => 0;
}

/// <summary>The variables of a paused run; shown while a run is paused.</summary>
public class ContextVariablesPanelViewModel : ViewModelBase
{
    public bool IsValid => false;

    public ObservableCollection<object> Variables { get; } = new();
}

/// <summary>The watched expressions of a paused run; shown while a run is paused.</summary>
public class WatchPanelViewModel : ViewModelBase
{
    public bool IsValid => false;

    public ObservableCollection<object> Items { get; } = new();
}

/// <summary>What the last search found.</summary>
public class SearchResultViewModel : ViewModelBase
{
    public int ResultsFound => 0;
}
