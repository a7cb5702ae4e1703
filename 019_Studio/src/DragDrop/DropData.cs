using BR.Logic;

namespace Studio.DragDrop;

/// <summary>
/// What is dropped on a script document, and where: with no target, the drop goes at the end of
/// the script.
/// </summary>
public abstract class DropData
{
    protected DropData(AbstractStep? target = null, DropPosition position = DropPosition.Down, bool isDirectlyOver = false)
    {
        Target = target;
        Position = position;
        IsDirectlyOver = isDirectlyOver;
    }

    public AbstractStep? Target { get; }

    public DropPosition Position { get; }

    /// <summary>Whether the pointer is over the target itself rather than beside it.</summary>
    public bool IsDirectlyOver { get; }
}

/// <summary>Steps dragged within or between script documents.</summary>
public sealed class StepDropData : DropData
{
    public StepDropData(IEnumerable<AbstractStep> steps) => Steps = steps.ToArray();

    public StepDropData(IEnumerable<AbstractStep> steps, AbstractStep? target, DropPosition position, bool isDirectlyOver)
        : base(target, position, isDirectlyOver) => Steps = steps.ToArray();

    public IReadOnlyList<AbstractStep> Steps { get; }
}

/// <summary>An activity dragged from the activities panel.</summary>
public sealed class ActivityInfoDropData : DropData
{
    public ActivityInfoDropData(Type activityInfo) => ActivityInfo = activityInfo;

    public ActivityInfoDropData(Type activityInfo, AbstractStep? target, DropPosition position, bool isDirectlyOver)
        : base(target, position, isDirectlyOver) => ActivityInfo = activityInfo;

    /// <summary>The activity's type.</summary>
    public Type ActivityInfo { get; }
}

/// <summary>Files dropped from outside: scripts to open.</summary>
public sealed class FileDropData : DropData
{
    public FileDropData(IEnumerable<string?> paths) => Paths = paths.OfType<string>().ToArray();

    public IReadOnlyList<string> Paths { get; }
}
