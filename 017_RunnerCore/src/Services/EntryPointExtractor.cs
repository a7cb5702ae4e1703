using System.IO.Abstractions;
using BR.Logic.Savers;
using Robot.Core;
using Runner.Core.Exceptions;
using Runner.Core.Extensions;

namespace Runner.Core.Services;

/// <summary>
/// Finds the script a robot starts a project with.
/// </summary>
public static class EntryPointExtractor
{
    /// <summary>
    /// The project's main script (its first one when none is marked main), relative to the
    /// project's folder, as <see cref="IRobotExtended.StartAsync"/> takes it. A zipped project is
    /// unpacked to a temp folder for the read, and the folder is deleted afterwards.
    /// </summary>
    /// <param name="path">The project file or folder, or the project's archive when <paramref name="isZipped"/> is set.</param>
    /// <param name="isZipped">Whether <paramref name="path"/> is an archive.</param>
    /// <param name="robotStartedBy">Who starts the robot; named in the error when the project cannot be read.</param>
    /// <exception cref="InvalidEvvivioProjectException">The project cannot be read or has no script.</exception>
    public static string ExtractEntryPoint(string path, bool isZipped, RobotStartedBy robotStartedBy)
    {
        IFileSystem fileSystem = new FileSystem();
        var projectPath = isZipped ? fileSystem.UnzipProjectAndGetTempPath(path) : path;

        try
        {
            var fileSaver = new FileSaver(projectPath);
            Exception? readException = null;
            var project = fileSaver.ReadProject(ref readException);
            if (readException is not null)
            {
                throw new InvalidEvvivioProjectException(
                    $"The project {path} started by {robotStartedBy} could not be read: {readException.Message}", readException);
            }

            // Checked here, because the InvalidDataException GetMainScriptPath would throw is
            // reported by the robot manager as a damaged package store.
            if (project!.Files.Count == 0)
            {
                throw new InvalidEvvivioProjectException($"The project {path} started by {robotStartedBy} has no script.");
            }

            return fileSystem.Path.GetRelativePath(fileSaver.ProjectDirectory, fileSaver.GetMainScriptPath(project));
        }
        finally
        {
            if (isZipped)
            {
                fileSystem.DeleteUnpackedProject(projectPath);
            }
        }
    }
}
