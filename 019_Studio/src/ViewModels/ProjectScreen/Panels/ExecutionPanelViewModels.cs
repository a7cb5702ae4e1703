using System.Collections.ObjectModel;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels;

// The panels of a run: its log, the breakpoints, and the variables and watched expressions of a
// paused run.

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
