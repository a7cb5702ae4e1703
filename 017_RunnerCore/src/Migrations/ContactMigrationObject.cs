/*
 * Abstract base for a loaded migration target. It holds the file path and the parsed content, and
 * the constructor rejects null for either. Writing the content back is left to SaveAsync in
 * derived types.
 */
using System.Diagnostics.CodeAnalysis;

namespace Runner.Core.Migrations
{
	public abstract class ContactMigrationObject<T> : IContactMigrationObject<T>
	{
		protected ContactMigrationObject(Evvivio.Common.FilePath filePath, T content)
		{
			ArgumentNullException.ThrowIfNull(filePath);
			ArgumentNullException.ThrowIfNull(content);

			FilePath = filePath;
			Content = content;
		}

		/// <inheritdoc />
		public Evvivio.Common.FilePath FilePath { get; }

		/// <inheritdoc />
		public T Content { get; }

		public abstract ValueTask SaveAsync(Stream stream, CancellationToken cancellationToken = default);
	}
}
