// Stand-in of the orchestration (master) server, which commands other machines and can't be had here;
// it keeps its state in memory. This file holds that state: users, tokens, tasks and their runs, projects.
using System.IO.Compression;
using System.Security.Cryptography;

namespace MasterServer
{
    internal record TaskDto(int Id, string Name, string Status);

    internal record ProjectDto(int Id, string Name, string Description, string? Version);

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
