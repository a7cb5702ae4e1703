/*
 * Upgrades a project file to the current format version, one version at a time. Migrator reads the
 * project through FileSaver, compares its FormatVersion with FileSaver.CurrentFormatVersion and,
 * if needed, has the backupper copy the project folder. It then runs the migration registered for
 * each version in turn and saves the result. A project newer than the current format is refused
 * rather than loaded.
 */
using BR.Logic;
using BR.Logic.Savers;
using BR.Migrations.Core.Data;
using Evvivio.Common;

namespace BR.Migrations.Core.Data
{
    /// <summary>A project as read for migration.</summary>
    public interface IMigrationObject
    {
        string ProjectPath { get; }

        Project Project { get; }
    }
}

namespace BR.Migrations.Core
{
    public class MigrationSettings
    {
        /// <summary>Migrate in place without keeping a copy of the project as it was.</summary>
        public static MigrationSettings WithoutBackup { get; } = new() { MakeBackup = false };

        /// <summary>
        /// Backups are on unless turned off, and a null settings argument means this default.
        /// </summary>
        public bool MakeBackup { get; init; } = true;
    }

    /// <summary>Brings a project from one format version to the next.</summary>
    public interface IMigration
    {
        int FromVersion { get; }

        Task MigrateAsync(IMigrationObject project, CancellationToken cancellationToken);
    }

    public interface IMigrationBackupper
    {
        Task BackupAsync(IMigrationObject project, CancellationToken cancellationToken);
    }

    public interface IMigrator
    {
        Task<IMigrationObject> LoadFromAsync(string projectPath);

        bool ShouldMigrate(IMigrationObject project);

        /// <summary>Loads the project and, when it is older than the current format, migrates and saves it.</summary>
        Task LoadAndMigrate(FilePath projectPath, MigrationSettings? settings, CancellationToken cancellationToken);
    }

    public class Migrator(IEnumerable<IMigration> migrations, IMigrationBackupper backupper) : IMigrator
    {
        /// <summary>
        /// Turns ReadProject's ref-argument error into a thrown exception. The work is synchronous,
        /// so the returned task is already complete.
        /// </summary>
        public Task<IMigrationObject> LoadFromAsync(string projectPath)
        {
            Exception? exception = null;
            var project = new FileSaver(projectPath).ReadProject(ref exception);
            if (exception != null)
            {
                throw exception;
            }

            return Task.FromResult<IMigrationObject>(new MigrationObject(projectPath, project!));
        }

        public bool ShouldMigrate(IMigrationObject project)
        {
            // A newer format throws instead of returning false, so such a project is never saved
            // back as the current format.
            if (project.Project.FormatVersion > FileSaver.CurrentFormatVersion)
            {
                throw new NotSupportedException($"{project.ProjectPath} was saved by a newer version (format {project.Project.FormatVersion}).");
            }

            return project.Project.FormatVersion < FileSaver.CurrentFormatVersion;
        }

        public async Task LoadAndMigrate(FilePath projectPath, MigrationSettings? settings, CancellationToken cancellationToken)
        {
            var project = await LoadFromAsync(projectPath);
            if (!ShouldMigrate(project))
            {
                return;
            }

            // The backup is taken before any migration runs, so it holds the project as it was
            // read.
            if ((settings ?? new MigrationSettings()).MakeBackup)
            {
                await backupper.BackupAsync(project, cancellationToken);
            }

            // Each pass runs the migration whose FromVersion equals the current version, and then
            // the loop raises the version itself, so a migration must not change FormatVersion. A
            // project at version 0 with current version 1 runs the FromVersion 0 migration once. A
            // missing step throws before anything is saved.
            while (project.Project.FormatVersion < FileSaver.CurrentFormatVersion)
            {
                var migration = migrations.FirstOrDefault(m => m.FromVersion == project.Project.FormatVersion)
                                ?? throw new NotSupportedException($"No migration takes a project from format {project.Project.FormatVersion}.");
                await migration.MigrateAsync(project, cancellationToken);
                project.Project.FormatVersion++;
            }

            // The project file is saved only after every migration has succeeded.
            new FileSaver(project.ProjectPath).SaveProject(project.Project);
        }

        private sealed record MigrationObject(string ProjectPath, Project Project) : IMigrationObject;
    }

    /// <summary>Copies the project's folder beside it, with the time in its name.</summary>
    public class MigrationBackupper : IMigrationBackupper
    {
        public Task BackupAsync(IMigrationObject project, CancellationToken cancellationToken)
        {
            var source = new FileSaver(project.ProjectPath).ProjectDirectory;
            // The backup is a sibling folder named after the project folder plus ".backup-" and
            // the local time to the second. Two backups within the same second use the same
            // folder, and File.Copy, which does not overwrite, then throws.
            var target = $"{source.TrimEnd(Path.DirectorySeparatorChar)}.backup-{DateTime.Now:yyyyMMdd-HHmmss}";
            foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cancellation is checked between files, so a cancelled backup leaves behind the
                // files copied so far.
                cancellationToken.ThrowIfCancellationRequested();
                var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                File.Copy(file, copy);
            }

            return Task.CompletedTask;
        }
    }
}
