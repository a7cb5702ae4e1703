using Evvivio.Common;

namespace Runner.Core.Migrations
{
	/// <summary>
	/// A contact file loaded for migration: where it came from, its parsed content, and how to
	/// write that content back.
	/// </summary>
	public interface IContactMigrationObject
	{
		/// <summary>
		/// Gets the path of the file the object was loaded from.
		/// </summary>
		FilePath FilePath { get; }

		/// <summary>
		/// Gets the parsed content; migrations change it in place.
		/// </summary>
		object Content { get; }

		/// <summary>
		/// Writes the content to the stream. The caller owns the stream.
		/// </summary>
		ValueTask SaveAsync(Stream stream, CancellationToken cancellationToken = default);
	}
}
