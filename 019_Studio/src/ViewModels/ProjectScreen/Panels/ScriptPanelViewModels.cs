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

/// <summary>The variables the active script's steps can use.</summary>
public class VariablesPanelViewModel : ViewModelBase
{
    public ObservableCollection<object> Variables { get; } = new();
}

/// <summary>The namespaces of the active script's expressions.</summary>
public class NamespacesPanelViewModel : ViewModelBase
{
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

/// <summary>What the last search found.</summary>
public class SearchResultViewModel : ViewModelBase
{
    public int ResultsFound => 0;
}
