namespace BR.Dependencies.Services
{
    /// <summary>A package that could not be found or loaded.</summary>
    /// <param name="PackageId">The package id, or <c>packages.config</c> when the list itself failed.</param>
    public sealed record LoadNugetError(string PackageId, string? Version, string Message, Exception? Exception = null)
    {
        public override string ToString() => Version == null ? $"{PackageId}: {Message}" : $"{PackageId} {Version}: {Message}";
    }

    /// <summary>Collects package load errors until they are read and cleared.</summary>
    public interface ILoadNugetErrorService
    {
        /// <summary>A snapshot of the errors, oldest first.</summary>
        IReadOnlyList<LoadNugetError> Errors { get; }

        bool HasErrors { get; }

        /// <summary>Raised after an error is added or the errors are cleared.</summary>
        event EventHandler? ErrorsChanged;

        void AddError(LoadNugetError error);

        void Clear();
    }

    /// <summary>Thread-safe in-memory <see cref="ILoadNugetErrorService"/>.</summary>
    public class LoadNugetErrorService : ILoadNugetErrorService
    {
        private readonly List<LoadNugetError> _errors = new();

        public IReadOnlyList<LoadNugetError> Errors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.ToArray();
                }
            }
        }

        public bool HasErrors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.Count > 0;
                }
            }
        }

        public event EventHandler? ErrorsChanged;

        public void AddError(LoadNugetError error)
        {
            lock (_errors)
            {
                _errors.Add(error);
            }

            ErrorsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (_errors)
            {
                _errors.Clear();
            }

            ErrorsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
