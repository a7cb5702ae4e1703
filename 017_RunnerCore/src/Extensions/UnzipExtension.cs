using System.IO.Abstractions;
using System.Text;
using BR.IO.Compression;
using BR.Logic.Savers;
using Evvivio.Common.FeatureFlags;
using Runner.Core.Exceptions;

namespace Runner.Core.Extensions;

/// <summary>
/// Unpacks zipped projects so they can be read like project folders.
/// </summary>
public static class UnzipExtension
{
    /// <summary>
    /// Unpacks the archive into a new folder under the temp path and gives the path of the first
    /// project file (*.pixproj) in it. The folder is left for the caller. Entry names are read as
    /// UTF-8 when the <see cref="Features.UTF8ForZip"/> feature is on.
    /// </summary>
    /// <exception cref="InvalidEvvivioProjectException">The file is no archive, or holds no project file.</exception>
    public static string UnzipProjectAndGetTempPath(this IFileSystem fileSystem, string archivePath)
    {
        var unpackDirectoryPath = fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), fileSystem.Path.GetRandomFileName());
        var encoding = RpaFeatureManager.Default.IsEnabled(Features.UTF8ForZip) ? Encoding.UTF8 : null;

        try
        {
            using (var archiveStream = fileSystem.File.OpenRead(archivePath))
            using (var archive = new FileArchive(archiveStream, encoding))
            {
                archive.ExtractToDirectory(unpackDirectoryPath);
            }
        }
        catch (InvalidDataException exception)
        {
            DeleteDirectory(fileSystem, unpackDirectoryPath);
            throw new InvalidEvvivioProjectException($"{archivePath} is not a project archive: {exception.Message}", exception);
        }

        var projectFilePath = fileSystem.Directory
            .EnumerateFiles(unpackDirectoryPath, "*" + FileSaver.ProjectExtension, SearchOption.AllDirectories)
            .FirstOrDefault();

        if (projectFilePath is null)
        {
            DeleteDirectory(fileSystem, unpackDirectoryPath);
            throw new InvalidEvvivioProjectException($"{archivePath} holds no project file ({FileSaver.ProjectExtension}).");
        }

        return projectFilePath;
    }

    /// <summary>
    /// Deletes the folder that <see cref="UnzipProjectAndGetTempPath"/> unpacked the project file
    /// into. A path outside the temp path is left alone.
    /// </summary>
    internal static void DeleteUnpackedProject(this IFileSystem fileSystem, string projectFilePath)
    {
        var tempPath = fileSystem.Path.TrimEndingDirectorySeparator(fileSystem.Path.GetTempPath());
        var directoryPath = fileSystem.Path.GetDirectoryName(projectFilePath);

        while (directoryPath is not null && fileSystem.Path.GetDirectoryName(directoryPath) is { } parentPath && parentPath != tempPath)
        {
            directoryPath = parentPath;
        }

        if (directoryPath is not null && fileSystem.Path.GetDirectoryName(directoryPath) == tempPath)
        {
            DeleteDirectory(fileSystem, directoryPath);
        }
    }

    private static void DeleteDirectory(IFileSystem fileSystem, string directoryPath)
    {
        if (fileSystem.Directory.Exists(directoryPath))
        {
            fileSystem.Directory.Delete(directoryPath, recursive: true);
        }
    }
}
