using System.IO.Abstractions;
using BR.Logic.Savers;
using Runner.Core.Exceptions;
using Runner.Core.Extensions;

namespace Runner.Core.Services;

/// <summary>
/// Checks a project (a *.pixproj file or its .zip) before the Runner takes it as a task contact.
/// </summary>
public static class EvvivioProjectValidationsService
{
    private const string ZipExtension = ".zip";

    /// <summary>
    /// Set by the last validation when it refused the project for being saved by an older Studio
    /// (a format older than the current one; such a project is migrated when it is added anyway).
    /// </summary>
    public static bool Evvivio16StudioNotSupport { get; set; }

    /// <summary>
    /// Reads the project and checks its format against this Runner and the compatibility settings.
    /// </summary>
    /// <param name="projectPath">The *.pixproj file or a .zip holding one.</param>
    /// <param name="isEvvivioStudioCompatible">Whether projects saved by the Studio are taken as they are.</param>
    /// <param name="runtimeMasterVersion">The master runtime the projects must fit; needed when <paramref name="isEvvivioStudioCompatible"/> is off.</param>
    /// <exception cref="InvalidEvvivioProjectException">The file is no readable project, is of an older format
    /// (<see cref="Evvivio16StudioNotSupport"/> then set), or no master runtime is named while Studio projects are not taken.</exception>
    /// <exception cref="EvvivioProjectVersionNotCompatibleException">The project is of a newer format than this Runner reads.</exception>
    public static Task ValidateEvvivioProject(string projectPath, bool isEvvivioStudioCompatible, Version? runtimeMasterVersion)
        => Task.Run(() => Validate(projectPath, isEvvivioStudioCompatible, runtimeMasterVersion));

    private static void Validate(string projectPath, bool isEvvivioStudioCompatible, Version? runtimeMasterVersion)
    {
        Evvivio16StudioNotSupport = false;
        IFileSystem fileSystem = new FileSystem();

        if (string.IsNullOrWhiteSpace(projectPath) || !fileSystem.File.Exists(projectPath))
        {
            throw new InvalidEvvivioProjectException($"No project file was found at {projectPath}.");
        }

        var extension = fileSystem.Path.GetExtension(projectPath);
        var isZipped = extension.Equals(ZipExtension, StringComparison.OrdinalIgnoreCase);
        if (!isZipped && !extension.Equals(FileSaver.ProjectExtension, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidEvvivioProjectException($"{projectPath} is neither a {FileSaver.ProjectExtension} file nor a {ZipExtension} of one.");
        }

        var projectFilePath = isZipped ? fileSystem.UnzipProjectAndGetTempPath(projectPath) : projectPath;
        try
        {
            Exception? readException = null;
            var project = new FileSaver(projectFilePath).ReadProject(ref readException);
            if (readException is not null)
            {
                throw new InvalidEvvivioProjectException($"{projectPath} could not be read: {readException.Message}", readException);
            }

            ValidateFormatVersion(project!.FormatVersion);

            if (!isEvvivioStudioCompatible && runtimeMasterVersion is null)
            {
                throw new InvalidEvvivioProjectException("Studio projects are not taken as they are, and no master runtime version is set.");
            }
        }
        finally
        {
            if (isZipped)
            {
                fileSystem.DeleteUnpackedProject(projectFilePath);
            }
        }
    }

    private static void ValidateFormatVersion(int formatVersion)
    {
        if (formatVersion > FileSaver.CurrentFormatVersion)
        {
            throw new EvvivioProjectVersionNotCompatibleException(
                $"The project is saved in format {formatVersion}; this Runner reads formats up to {FileSaver.CurrentFormatVersion}.");
        }

        if (formatVersion < FileSaver.CurrentFormatVersion)
        {
            Evvivio16StudioNotSupport = true;
            throw new InvalidEvvivioProjectException($"The project is saved in format {formatVersion} by an older Studio.");
        }
    }
}
