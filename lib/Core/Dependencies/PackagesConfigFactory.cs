using System.IO.Abstractions;
using NuGet.Packaging;

namespace BR.NuGet
{
    /// <summary>Reads and writes a project's <c>packages.config</c>: the package ids and versions the project uses.</summary>
    public interface IPackagesConfigFactory
    {
        /// <summary>The <c>packages.config</c> path in the project's folder.</summary>
        string GetPath(string projectDirectory);

        /// <summary>The packages listed in the project's <c>packages.config</c>; empty when the file is absent.</summary>
        /// <exception cref="PackagesConfigReaderException">The file is not a valid packages.config.</exception>
        IReadOnlyList<PackageReference> Read(string projectDirectory);

        /// <summary>Writes (replaces) the project's <c>packages.config</c> with <paramref name="packages"/>.</summary>
        void Write(string projectDirectory, IEnumerable<PackageReference> packages);
    }

    /// <summary><see cref="IPackagesConfigFactory"/> over NuGet's own packages.config reader and writer.</summary>
    public class PackagesConfigFactory : IPackagesConfigFactory
    {
        public const string FileName = "packages.config";

        private readonly IFileSystem _fileSystem;

        public PackagesConfigFactory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public string GetPath(string projectDirectory) => _fileSystem.Path.Combine(projectDirectory, FileName);

        public IReadOnlyList<PackageReference> Read(string projectDirectory)
        {
            var path = GetPath(projectDirectory);
            if (!_fileSystem.File.Exists(path))
            {
                return Array.Empty<PackageReference>();
            }

            using var stream = _fileSystem.File.OpenRead(path);
            return new PackagesConfigReader(stream).GetPackages().ToList();
        }

        public void Write(string projectDirectory, IEnumerable<PackageReference> packages)
        {
            _fileSystem.Directory.CreateDirectory(projectDirectory);
            using var stream = _fileSystem.File.Create(GetPath(projectDirectory));
            // The writer puts the document into the stream when it is disposed.
            using var writer = new PackagesConfigWriter(stream, createNew: true);
            foreach (var package in packages)
            {
                writer.AddPackageEntry(package);
            }
        }
    }
}
