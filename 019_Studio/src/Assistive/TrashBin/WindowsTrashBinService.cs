using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Studio.Assistive.TrashBin;

/// <summary>The Windows Recycle Bin, through the shell's delete with undo (<c>SHFileOperation</c>), without its dialogs.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsTrashBinService : ITrashBinService
{
    private const uint FO_DELETE = 0x0003;
    private const ushort FOF_SILENT = 0x0004;
    private const ushort FOF_NOCONFIRMATION = 0x0010;
    private const ushort FOF_ALLOWUNDO = 0x0040;
    private const ushort FOF_NOERRORUI = 0x0400;

    public bool MoveToTrash(string path)
    {
        var fullPath = Path.GetFullPath(path);
        if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
        {
            throw new FileNotFoundException($"Nothing is at {fullPath}.", fullPath);
        }

        var operation = new SHFILEOPSTRUCT
        {
            wFunc = FO_DELETE,
            // The list of paths ends with an empty one.
            pFrom = fullPath + "\0\0",
            fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI,
        };
        var result = SHFileOperation(ref operation);
        if (result != 0 || operation.fAnyOperationsAborted)
        {
            throw new IOException($"{fullPath} could not be moved to the Recycle Bin (shell error 0x{result:X}).");
        }

        return true;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT
    {
        public nint hwnd;
        public uint wFunc;
        public string pFrom;
        public string? pTo;
        public ushort fFlags;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fAnyOperationsAborted;
        public nint hNameMappings;
        public string? lpszProgressTitle;
    }
}
