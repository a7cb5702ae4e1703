using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace Studio.Assistive.TrashBin;

/// <summary>
/// The user's trash as the freedesktop.org Trash specification sets it out, which the Linux
/// desktops and file managers share: the item goes into <c>files/</c> of the home trash
/// (<c>$XDG_DATA_HOME/Trash</c>, by default <c>~/.local/share/Trash</c>) and, under the same
/// name, <c>info/&lt;name&gt;.trashinfo</c> tells where it was and when it was deleted, so that it
/// can be restored. The info file is written first (it claims the name), and taken back when the
/// move fails. An item on another file system is copied into the home trash, then deleted.
/// </summary>
[SupportedOSPlatform("linux")]
public sealed class LinuxTrashBinService : ITrashBinService
{
    private const UnixFileMode OwnerOnly = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;

    public LinuxTrashBinService()
        : this(null)
    {
    }

    /// <param name="trashFolder">The trash folder; null for the home trash.</param>
    public LinuxTrashBinService(string? trashFolder)
    {
        TrashFolder = trashFolder ?? DefaultTrashFolder();
    }

    /// <summary>The trash: it holds <c>files</c> and <c>info</c>.</summary>
    public string TrashFolder { get; }

    public bool MoveToTrash(string path)
    {
        var source = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        var isLink = new FileInfo(source).LinkTarget != null;
        var isDirectory = !isLink && Directory.Exists(source);
        if (!isLink && !isDirectory && !File.Exists(source))
        {
            throw new FileNotFoundException($"Nothing is at {source}.", source);
        }

        var filesFolder = Path.Combine(TrashFolder, "files");
        var infoFolder = Path.Combine(TrashFolder, "info");
        Directory.CreateDirectory(filesFolder, OwnerOnly);
        Directory.CreateDirectory(infoFolder, OwnerOnly);

        var (infoPath, target) = ClaimName(source, filesFolder, infoFolder);
        try
        {
            if (isLink)
            {
                MoveLink(source, target);
            }
            else
            {
                Move(source, target, isDirectory);
            }
        }
        catch
        {
            File.Delete(infoPath);
            throw;
        }

        return true;
    }

    /// <summary>The percent-encoded path as the <c>Path</c> key of a trash info file holds it (the way a URI's path is written).</summary>
    public static string EncodePath(string path)
    {
        var text = new StringBuilder();
        foreach (var b in Encoding.UTF8.GetBytes(path))
        {
            var c = (char)b;
            if (char.IsAsciiLetterOrDigit(c) || c is '/' or '-' or '_' or '.' or '~')
            {
                text.Append(c);
            }
            else
            {
                text.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
        }

        return text.ToString();
    }

    private static string DefaultTrashFolder()
    {
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (string.IsNullOrEmpty(dataHome) || !Path.IsPathRooted(dataHome))
        {
            dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        }

        return Path.Combine(dataHome, "Trash");
    }

    /// <summary>
    /// Writes the info file under the item's name, or the first free one of "name.2.ext",
    /// "name.3.ext", ...; creating it fails when another process took the name, so each name is
    /// given once.
    /// </summary>
    private static (string InfoPath, string Target) ClaimName(string source, string filesFolder, string infoFolder)
    {
        var name = Path.GetFileName(source);
        var stem = Path.GetFileNameWithoutExtension(name);
        var extension = Path.GetExtension(name);
        var info = "[Trash Info]\n"
                   + $"Path={EncodePath(source)}\n"
                   + $"DeletionDate={DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture)}\n";
        for (var number = 1; ; number++)
        {
            var candidate = number == 1 ? name : $"{stem}.{number}{extension}";
            var target = Path.Combine(filesFolder, candidate);
            if (File.Exists(target) || Directory.Exists(target) || new FileInfo(target).LinkTarget != null)
            {
                continue;
            }

            var infoPath = Path.Combine(infoFolder, candidate + ".trashinfo");
            try
            {
                using var stream = new FileStream(infoPath, FileMode.CreateNew, FileAccess.Write);
                stream.Write(Encoding.UTF8.GetBytes(info));
                return (infoPath, target);
            }
            catch (IOException) when (File.Exists(infoPath))
            {
                // Taken meanwhile: the next number.
            }
        }
    }

    private static void Move(string source, string target, bool isDirectory)
    {
        if (!isDirectory)
        {
            // A file is copied and deleted by File.Move itself when it is on another file system.
            File.Move(source, target);
            return;
        }

        try
        {
            Directory.Move(source, target);
        }
        catch (IOException) when (Directory.Exists(source) && !Directory.Exists(target))
        {
            // Another file system: copied, then deleted; a half-made copy is removed again.
            try
            {
                CopyDirectory(source, target);
            }
            catch
            {
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }

                throw;
            }

            Directory.Delete(source, true);
        }
    }

    /// <summary>Moves the link itself (never what it points to); on another file system a new link to the same target takes its place.</summary>
    private static void MoveLink(string source, string target)
    {
        const int EXDEV = 18;
        if (rename(source, target) == 0)
        {
            return;
        }

        var error = Marshal.GetLastPInvokeError();
        if (error != EXDEV)
        {
            throw new IOException($"{source} could not be moved to the trash: {Marshal.GetPInvokeErrorMessage(error)}.");
        }

        File.CreateSymbolicLink(target, new FileInfo(source).LinkTarget!);
        File.Delete(source);
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int rename([MarshalAs(UnmanagedType.LPUTF8Str)] string oldPath, [MarshalAs(UnmanagedType.LPUTF8Str)] string newPath);

    private static void CopyDirectory(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (var entry in new DirectoryInfo(source).EnumerateFileSystemInfos())
        {
            var destination = Path.Combine(target, entry.Name);
            if (entry.LinkTarget is { } linkTarget)
            {
                File.CreateSymbolicLink(destination, linkTarget);
            }
            else if (entry is DirectoryInfo)
            {
                CopyDirectory(entry.FullName, destination);
            }
            else
            {
                File.Copy(entry.FullName, destination);
            }
        }
    }
}
