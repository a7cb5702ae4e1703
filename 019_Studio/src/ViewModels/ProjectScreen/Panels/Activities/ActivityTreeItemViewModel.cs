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
    }

    public Type ActivityType { get; }

    public string Name => _sample.ActivityScreenName;

    public ImageKind? ImageKind => _sample.ImageKind;

    public object? ImageData => _sample.ImageData;
}
