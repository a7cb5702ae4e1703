namespace Studio.Assistive.TrashBin;

/// <summary>For systems whose trash this suite does not know: nothing is moved, and the caller is told so.</summary>
public sealed class EmptyTrashBinService : ITrashBinService
{
    public bool MoveToTrash(string path) => false;
}
