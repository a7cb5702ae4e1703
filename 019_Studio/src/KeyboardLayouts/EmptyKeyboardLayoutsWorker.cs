namespace KeyboardLayouts;

/// <summary>For systems whose layouts this suite can't read: there are none, and nothing switches.</summary>
public sealed class EmptyKeyboardLayoutsWorker : IKeyboardLayoutsWorker
{
    public IReadOnlyList<KeyboardLayout> GetLayouts() => [];

    public KeyboardLayout? GetCurrentLayout() => null;

    public bool TrySetCurrentLayout(KeyboardLayout layout) => false;
}
