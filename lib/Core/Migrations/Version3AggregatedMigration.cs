using BR.Logic;
using BR.Logic.Savers;
using BR.Migrations.Core;
using BR.Migrations.Core.Data;

namespace BR.Migrations.Concrete
{
    /// <summary>
    /// Brings a project of the format before the current one (format 0: projects written before
    /// format versions were counted) to the current format in one step, with all the fixes that
    /// the older project files need together:
    /// <list type="bullet">
    /// <item>a project without a name takes the name of its file;</item>
    /// <item>the script paths are made relative to the project's folder, with <c>/</c> between
    /// folders, and each is listed once;</item>
    /// <item>a project that lists no script lists the <c>*.pix</c> files of its folder;</item>
    /// <item>exactly one script is the main one: the first marked so, else <c>Main.pix</c>, else
    /// the first.</item>
    /// </list>
    /// <see cref="Migrator"/> then sets the format version and saves the project.
    /// </summary>
    public class Version3AggregatedMigration : IMigration
    {
        public const string MainScriptName = "Main" + FileSaver.ScriptExtension;

        public int FromVersion => FileSaver.CurrentFormatVersion - 1;

        public Task MigrateAsync(IMigrationObject project, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var directory = new FileSaver(project.ProjectPath).ProjectDirectory;
            var model = project.Project;

            if (string.IsNullOrWhiteSpace(model.Name))
            {
                model.Name = Path.GetFileNameWithoutExtension(project.ProjectPath);
            }

            var files = new List<ProjectFile>();
            foreach (var file in model.Files)
            {
                var path = RelativePath(directory, file.Path);
                var known = files.Find(f => f.Path == path);
                if (known == null)
                {
                    files.Add(new ProjectFile { Path = path, IsMain = file.IsMain });
                }
                else
                {
                    known.IsMain |= file.IsMain;
                }
            }

            if (files.Count == 0)
            {
                files.AddRange(Directory.EnumerateFiles(directory, "*" + FileSaver.ScriptExtension, SearchOption.AllDirectories)
                    .Select(f => RelativePath(directory, f))
                    .Order(StringComparer.Ordinal)
                    .Select(f => new ProjectFile { Path = f }));
            }

            var main = files.Find(f => f.IsMain)
                       ?? files.Find(f => string.Equals(f.Path, MainScriptName, StringComparison.OrdinalIgnoreCase))
                       ?? files.FirstOrDefault();
            foreach (var file in files)
            {
                file.IsMain = ReferenceEquals(file, main);
            }

            model.Files = files;
            return Task.CompletedTask;
        }

        /// <summary>The path relative to the project's folder when it is inside it (as given otherwise), with '/' between folders.</summary>
        private static string RelativePath(string directory, string path)
        {
            var normalized = path.Replace('\\', '/');
            if (Path.IsPathRooted(normalized))
            {
                var relative = Path.GetRelativePath(directory, normalized);
                if (!relative.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(relative))
                {
                    normalized = relative;
                }
            }

            normalized = normalized.Replace('\\', '/');
            return normalized.StartsWith("./", StringComparison.Ordinal) ? normalized[2..] : normalized;
        }
    }
}
