/*
 * Loads contact files into migration objects and runs an ordered set of migrations over them.
 * LoadAsync picks a loader by file name alone, and only the parameters file is recognized.
 * ApplyMigrationsAsync lets each migration decide through CanMigrate whether it applies, then
 * awaits it before moving to the next, so later migrations see earlier edits. Saving is done
 * separately through the object's SaveAsync.
 */
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Evvivio.Common;
using Runner.Core.Migrations.ContactParameters;

namespace Runner.Core.Migrations
{
	public sealed class ContactMigrator : IContactMigrator
	{
		private const string ParametersSettingFileName = "parameters.json";

		private readonly IFileSystem _fileSystem;
		private readonly ImmutableArray<IContactMigration> _migrations;

		public ContactMigrator(IFileSystem fileSystem, IEnumerable<IContactMigration> migrations)
		{
			ArgumentNullException.ThrowIfNull(fileSystem);
			ArgumentNullException.ThrowIfNull(migrations);

			_fileSystem = fileSystem;
			// The sequence is copied to an array once, so later changes to the supplied collection
			// can't alter the set or order of migrations; AsImmutableArray wraps that array
			// without copying again.
			_migrations = ImmutableCollectionsMarshal.AsImmutableArray(migrations.ToArray());
		}

		/// <inheritdoc />
		public ValueTask<IContactMigrationObject> LoadAsync(FilePath filePath, CancellationToken cancellationToken = default)
		{
			ArgumentException.ThrowIfNullOrEmpty(filePath);

			ReadOnlySpan<char> filePathSpan = ((string)filePath).AsSpan();
			ReadOnlySpan<char> fileName = _fileSystem.Path.GetFileName(filePathSpan);

			// Only the file-name part is compared, ignoring case, so a path ending in
			// "Parameters.JSON" matches; any other name falls through to NotSupportedException.
			if (fileName.Equals(ParametersSettingFileName, StringComparison.OrdinalIgnoreCase))
			{
				return LoadContactMigrationParametersAsync(filePath, cancellationToken);
			}

			throw new NotSupportedException($"File '{fileName}' is not supported.");
		}

		/// <inheritdoc />
		public ValueTask ApplyMigrationsAsync(IContactMigrationObject obj, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(obj);

			// An already-cancelled token yields a cancelled ValueTask rather than a synchronous
			// throw.
			if (cancellationToken.IsCancellationRequested)
			{
				return ValueTask.FromCanceled(cancellationToken);
			}

			return ApplyMigrationsInternalAsync(obj, cancellationToken);
		}

		private async ValueTask ApplyMigrationsInternalAsync(IContactMigrationObject contactMigrationObject, CancellationToken cancellationToken)
		{
			foreach (IContactMigration migration in _migrations)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (migration.CanMigrate(contactMigrationObject))
				{
					await migration.ApplyAsync(contactMigrationObject, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		private async ValueTask<IContactMigrationObject> LoadContactMigrationParametersAsync(FilePath filePath, CancellationToken cancellationToken)
		{
			await using FileSystemStream fileStream = _fileSystem.File.OpenRead(filePath);
			// Invalid JSON surfaces as the JsonException from ParseAsync; a file holding only the
			// literal null parses to null, which the ContactMigrationParameters constructor
			// rejects with ArgumentNullException.
			JsonNode jsonNode = await JsonNode.ParseAsync(fileStream, cancellationToken: cancellationToken).ConfigureAwait(false);

			return new ContactMigrationParameters(filePath, jsonNode);
		}
	}
}
