namespace Studio.Assistive.TrashBin;

/// <summary>Deletes files and folders into the user's trash, from where the user can restore them.</summary>
public interface ITrashBinService
{
    /// <summary>Moves the file or folder (with all it holds) to the trash.</summary>
    /// <returns>Whether it was moved; false (and nothing done) when this system has no trash the service can use.</returns>
    /// <exception cref="FileNotFoundException">Nothing is at <paramref name="path"/>.</exception>
    /// <exception cref="IOException">It could not be moved; it is then where it was.</exception>
    bool MoveToTrash(string path);
}
