using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Evvivio.Common
{
    /// <summary>
    /// A path to a folder. The type marks script parameters that take a folder; the value converts to
    /// and from <see cref="string"/> freely and is written to JSON as a plain string.
    /// </summary>
    [JsonConverter(typeof(PathJsonConverter))]
    public sealed record DirectoryPath
    {
        private readonly string _path;

        public DirectoryPath(string path)
        {
            ArgumentNullException.ThrowIfNull(path);
            _path = path;
        }

        [return: NotNullIfNotNull(nameof(path))]
        public static implicit operator DirectoryPath?(string? path) => path is null ? null : new DirectoryPath(path);

        [return: NotNullIfNotNull(nameof(path))]
        public static implicit operator string?(DirectoryPath? path) => path?._path;

        public override string ToString() => _path;
    }
}
