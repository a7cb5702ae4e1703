using Evvivio.Common;

namespace Runner.Core.Migrations
{
	/// <summary>
	/// Loads contact files into migration objects and runs the registered migrations on them.
	/// </summary>
	public interface IContactMigrator
	{
		/// <summary>
		/// Reads the file into a migration object of the kind its name calls for.
		/// </summary>
		ValueTask<IContactMigrationObject> LoadAsync(FilePath filePath, CancellationToken cancellationToken = default);

		/// <summary>
		/// Applies, in order, every migration that can handle the object.
		/// </summary>
		ValueTask ApplyMigrationsAsync(IContactMigrationObject obj, CancellationToken cancellationToken = default);
	}
}
