namespace Studio.ViewModels.DragDrop;

/// <summary>What the activities panel puts on a drag: the activity's type.</summary>
public sealed class ActivityInfoDragData
{
    public ActivityInfoDragData(Type activityInfo) => ActivityInfo = activityInfo;

    public Type ActivityInfo { get; }
}
