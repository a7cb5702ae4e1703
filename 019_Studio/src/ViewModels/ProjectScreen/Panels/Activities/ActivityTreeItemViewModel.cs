using System.Reflection;
using BR.Core.Attributes;
using BR.Enums;
using BR.Logic;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Panels.Activities;

/// <summary>An activity in the activities panel: its name and icon, and its type to make a step of.</summary>
public class ActivityTreeItemViewModel : ViewModelBase
{
    private readonly ExecutableStep _sample;

    public ActivityTreeItemViewModel(Type activityType)
    {
        ActivityType = activityType;
        _sample = new ExecutableStep(activityType);
        // The path is "Group > Name"; an activity without one is grouped by its namespace.
        Group = activityType.GetCustomAttribute<LocalizablePathAttribute>()?.Value?.Split('>')[0].Trim() is { Length: > 0 } group
            ? group
            : activityType.Namespace ?? string.Empty;
    }

    public Type ActivityType { get; }

    public string Name => _sample.ActivityScreenName;

    /// <summary>The group of the activities panel the activity is listed in.</summary>
    public string Group { get; }

    public ImageKind? ImageKind => _sample.ImageKind;

    public object? ImageData => _sample.ImageData;
}
