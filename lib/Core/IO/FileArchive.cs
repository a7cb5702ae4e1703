/*
 * Opens an archive from a stream after checking its leading bytes, and writes archives entry by
 * entry through a writer chosen by format. FileArchive checks the signature, rewinds the stream
 * and wraps it in a read-mode ZipArchive that leaves the caller's stream open. The factory builds
 * a create-mode writer that copies files in as entries. Format and ZipArchiveEncoding let an
 * archive that was read be written back in the same form.
 */
using System.IO.Compression;
using System.Text;

namespace BR.IO.Compression
{
    public enum ArchiveFormat
    {
        Zip
    }

    /// <summary>An archive read from a stream; its format is found from its first bytes.</summary>
    public class FileArchive : IDisposable
    {
        /// <summary>
        /// The stream's first bytes are compared with these, and the array's length sets how many
        /// bytes are read.
        /// </summary>
        private static readonly byte[] ZipSignature = { 0x50, 0x4B };

        private readonly ZipArchive _zip;

        /// <param name="encoding">The encoding of entry names that are not marked as UTF-8; null for the default.</param>
        public FileArchive(Stream stream, Encoding? encoding = null)
        {
            var start = new byte[ZipSignature.Length];
            // A short read, such as from an empty stream, counts as not being an archive. The
            // stream must be seekable for the rewind that follows.
            var read = stream.Read(start, 0, start.Length);
            if (read < start.Length || !start.SequenceEqual(ZipSignature))
            {
                throw new InvalidDataException("The file is not an archive of a known format.");
            }

            // Seeking back by the number of bytes read returns to where the caller's stream stood,
            // so ZipArchive sees the archive from its start.
            stream.Seek(-read, SeekOrigin.Current);
            Format = ArchiveFormat.Zip;
            ZipArchiveEncoding = encoding;
            // Because leaveOpen is true, disposing this archive leaves the stream open, and the
            // caller still owns it.
            _zip = new ZipArchive(stream, ZipArchiveMode.Read, true, encoding);
        }

        public ArchiveFormat Format { get; }

        /// <summary>The entry-name encoding to write the archive back with.</summary>
        public Encoding? ZipArchiveEncoding { get; }

        /// <summary>
        /// The true argument overwrites files that already exist in the directory.
        /// </summary>
        public void ExtractToDirectory(string directory) => _zip.ExtractToDirectory(directory, true);

        public void Dispose()
        {
            _zip.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    public interface IArchiveWriter : IAsyncDisposable
    {
        Task WriteEntryAsync(string file, string entryName);
    }

    public class ArchiveWriterFactory
    {
        public IArchiveWriter Create(ArchiveFormat format, Stream stream, Encoding? zipArchiveEncoding = null)
            => format switch
            {
                ArchiveFormat.Zip => new ZipArchiveWriter(new ZipArchive(stream, ZipArchiveMode.Create, true, zipArchiveEncoding)),
                _ => throw new ArgumentOutOfRangeException(nameof(format))
            };

        private sealed class ZipArchiveWriter(ZipArchive zip) : IArchiveWriter
        {
            public async Task WriteEntryAsync(string file, string entryName)
            {
                // Backslashes become forward slashes, the separator that zip entry names use, so
                // Windows relative paths map to folders inside the archive.
                var entry = zip.CreateEntry(entryName.Replace('\\', '/'));
                await using var target = entry.Open();
                await using var source = File.OpenRead(file);
                await source.CopyToAsync(target);
            }

            public ValueTask DisposeAsync()
            {
                // Disposing a create-mode ZipArchive finishes writing the archive, and the
                // caller's stream stays open.
                zip.Dispose();
                return ValueTask.CompletedTask;
            }
        }
    }
}
