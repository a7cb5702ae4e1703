namespace UI.Flowchart.Enums;
internal enum NodeDragState
{
    /// <summary>
    /// None means no drag is in progress.
    /// </summary>
    None,

    /// <summary>
    /// Действие перетаскивания отдельной ноды.
    /// </summary>
    RegularDrag,

    /// <summary>
    /// Действие перетаскивания выделенных нод.
    /// </summary>
    MultiSelectDrag,

    /// <summary>
    /// Действие перетаскивания нод над <see cref="Container.HeaderBlockViewModel"/> контейнерной ноды.
    /// </summary>
    DragOverContainer
}
