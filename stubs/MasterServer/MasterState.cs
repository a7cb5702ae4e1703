// Stand-in of the orchestration (master) server, which commands other machines and can't be had here;
// it keeps its state in memory. This file holds that state: users, tokens, tasks and their runs, projects.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace MasterServer
{
    internal record TaskDto(int Id, string Name, string Status);

    internal record ProjectDto(int Id, string Name, string Description, string? Version);

    /// <summary>A package of the storage: its versions, and the metadata of the newest one added.</summary>
    internal record PackageDto(string Id, List<string> Versions, string? Title, string? Description, string? Authors, string? Owners, byte[]? Icon);

    internal enum Outcome { Ok, NotFound, Conflict }

    /// <summary>All of the stand-in's state, behind one lock.</summary>
    internal sealed class MasterState
    {
        private sealed class RemoteTask(int id, string name)
        {
            public int Id => id;
            public string Name => name;
            public DateTimeOffset? StartedAt;   // of the last run; null when none, or it was cancelled
        }

        private sealed class Project(int id, string name, string description)
        {
            public int Id => id;
            public string Name => name;
            public string Description => description;
            public readonly Dictionary<string, byte[]> Versions = new(StringComparer.Ordinal);
            public string? Current;
        }

        private readonly object _lock = new();
        private readonly MasterStandInOptions _options;
        private readonly List<(string Login, string Password)> _users;
        private readonly HashSet<string> _tokens = new(StringComparer.Ordinal);
        private readonly List<RemoteTask> _tasks = new();
        private readonly List<Project> _projects = new();
        // Keyed by id (any case), then by version as the package's nuspec writes it.
        private readonly Dictionary<string, (PackageDto Info, Dictionary<string, byte[]> Files)> _packages = new(StringComparer.OrdinalIgnoreCase);

        public MasterState(MasterStandInOptions options)
        {
            _options = options;
            _users = options.Users.ToList();
            foreach (var name in options.Tasks)
                _tasks.Add(new RemoteTask(_tasks.Count + 1, name));
            foreach (var folder in options.ProjectFolders)
            {
                var full = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                using var zip = new MemoryStream();
                ZipFile.CreateFromDirectory(full, zip);   // entries relative to the folder, no base directory
                var project = new Project(_projects.Count + 1, Path.GetFileName(full), "");
                project.Versions["1.0"] = zip.ToArray();
                project.Current = "1.0";
                _projects.Add(project);
            }
            foreach (var folder in options.PackageFolders)
                foreach (var file in Directory.EnumerateFiles(folder, "*.nupkg", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
                    AddPackage(File.ReadAllBytes(file));
        }

        /// <summary>Stores a .nupkg under the id and version its nuspec gives; a file that is no package is refused.</summary>
        public void AddPackage(byte[] nupkg)
        {
            using var zip = new ZipArchive(new MemoryStream(nupkg), ZipArchiveMode.Read);
            var nuspec = zip.Entries.FirstOrDefault(e => !e.FullName.Contains('/') && e.Name.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase))
                         ?? throw new InvalidDataException("The package has no .nuspec at its top.");
            XElement metadata;
            using (var stream = nuspec.Open())
                metadata = XDocument.Load(stream).Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "metadata")
                           ?? throw new InvalidDataException("The .nuspec has no metadata.");
            string? Value(string name) => metadata.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
            var id = Value("id") is { Length: > 0 } i ? i : throw new InvalidDataException("The .nuspec has no id.");
            var version = Value("version") is { Length: > 0 } v ? v : throw new InvalidDataException("The .nuspec has no version.");
            // An embedded icon is named by its path in the package.
            byte[]? icon = null;
            if (Value("icon") is { Length: > 0 } iconPath
                && zip.GetEntry(iconPath.Replace('\\', '/')) is { } iconEntry)
            {
                using var bytes = new MemoryStream();
                using (var stream = iconEntry.Open())
                    stream.CopyTo(bytes);
                icon = bytes.ToArray();
            }
            lock (_lock)
            {
                var files = _packages.TryGetValue(id, out var known) ? known.Files : new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
                files[version] = nupkg;
                _packages[id] = (new PackageDto(known.Info?.Id ?? id, files.Keys.ToList(), Value("title"), Value("description"),
                    Value("authors"), Value("owners"), icon), files);
            }
        }

        public List<PackageDto> Packages()
        {
            lock (_lock) return _packages.Values.Select(p => p.Info).OrderBy(p => p.Id, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The .nupkg of a version of a package (id and version in any case); null when the storage lacks it.</summary>
        public byte[]? Package(string id, string version)
        {
            lock (_lock)
                return _packages.TryGetValue(id, out var package) && package.Files.TryGetValue(version, out var bytes) ? bytes : null;
        }

        /// <summary>A new token for a known login and its password; otherwise null.</summary>
        public string? SignIn(string? login, string? password)
        {
            if (!_users.Any(u => u.Login == login && u.Password == password))
                return null;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            lock (_lock) _tokens.Add(token);
            return token;
        }

        public bool IsValidToken(string token)
        {
            lock (_lock) return _tokens.Contains(token);
        }

        // A task's status follows from when its last run started: no timers.
        private string StatusOf(RemoteTask task)
        {
            if (task.StartedAt is not { } started)
                return "Available";
            var elapsed = DateTimeOffset.UtcNow - started;
            if (elapsed < _options.QueueTime) return "Waiting";
            if (elapsed < _options.QueueTime + _options.WorkTime) return "Working";
            return "Finished";
        }

        private TaskDto ToDto(RemoteTask task) => new(task.Id, task.Name, StatusOf(task));

        public List<TaskDto> Tasks()
        {
            lock (_lock) return _tasks.Select(ToDto).ToList();
        }

        /// <summary>Starts (start = true) or cancels a run of the task.</summary>
        public (Outcome, TaskDto?) StartOrCancel(int id, bool start)
        {
            lock (_lock)
            {
                var task = _tasks.FirstOrDefault(t => t.Id == id);
                if (task is null)
                    return (Outcome.NotFound, null);
                var running = StatusOf(task) is "Waiting" or "Working";
                if (running == start)
                    return (Outcome.Conflict, ToDto(task));
                task.StartedAt = start ? DateTimeOffset.UtcNow : null;
                return (Outcome.Ok, ToDto(task));
            }
        }

        private static ProjectDto ToDto(Project p) => new(p.Id, p.Name, p.Description, p.Current);

        public List<ProjectDto> Projects()
        {
            lock (_lock) return _projects.Select(ToDto).ToList();
        }

        public ProjectDto AddProject(string name, string description)
        {
            lock (_lock)
            {
                _projects.Add(new Project(_projects.Count + 1, name, description));
                return ToDto(_projects[^1]);
            }
        }

        /// <summary>Keeps the bytes of a version; makeCurrent, or a first version, makes it current.</summary>
        public ProjectDto? AddVersion(int id, string version, byte[] archive, bool makeCurrent)
        {
            lock (_lock)
            {
                var project = _projects.FirstOrDefault(p => p.Id == id);
                if (project is null)
                    return null;
                project.Versions[version] = archive;
                if (makeCurrent || project.Current is null)
                    project.Current = version;
                return ToDto(project);
            }
        }

        /// <summary>The archive of a version ("current" for the current one); null when unknown.</summary>
        public byte[]? Archive(int id, string version)
        {
            lock (_lock)
            {
                var project = _projects.FirstOrDefault(p => p.Id == id);
                if (project is null)
                    return null;
                var key = string.Equals(version, "current", StringComparison.OrdinalIgnoreCase) ? project.Current : version;
                return key is not null && project.Versions.TryGetValue(key, out var bytes) ? bytes : null;
            }
        }
    }
}
