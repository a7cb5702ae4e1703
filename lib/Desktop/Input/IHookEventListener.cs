namespace Desktop.Core.Input;

/// <summary>
/// Global keyboard and mouse hooks: the input events of the whole desktop, whichever window gets them.
/// </summary>
public interface IHookEventListener
{
    /// <summary>A key went down.</summary>
    IObservable<IKeyboardEvent> KeyboardKeyDown { get; }

    /// <summary>A key went up.</summary>
    IObservable<IKeyboardEvent> KeyboardKeyUp { get; }

    /// <summary>A mouse button (left, middle or right) was pressed.</summary>
    IObservable<IMouseClickEvent> MouseDown { get; }

    /// <summary>The mouse pointer moved.</summary>
    IObservable<IMouseMoveEvent> MouseMove { get; }
}
