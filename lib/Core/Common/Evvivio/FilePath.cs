using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Evvivio.Common
{
    /// <summary>
    /// A path to a file. The type marks script parameters that take a file; the value converts to and
    /// from <see cref="string"/> freely and is written to JSON as a plain string.
    /// </summary>
    [JsonConverter(typeof(PathJsonConverter))]
    public sealed record FilePath
    {
        private readonly string _path;

        public FilePath(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            _path = path;
        }

        [return: NotNullIfNotNull(nameof(path))]
        public static implicit operator FilePath?(string? path) => path is null ? null : new FilePath(path);

        [return: NotNullIfNotNull(nameof(path))]
        public static implicit operator string?(FilePath? path) => path?._path;

        public override string ToString() => _path;
    }
}
