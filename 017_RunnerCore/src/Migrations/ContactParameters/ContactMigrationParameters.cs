/*
 * Parameters-file migration object whose content is a mutable JSON tree. Migrations edit that tree
 * in place, and SaveAsync serializes it as compact, unindented JSON into a stream the caller
 * supplies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using Evvivio.Common;

namespace Runner.Core.Migrations.ContactParameters
{
	public sealed class ContactMigrationParameters : ContactMigrationObject<JsonNode>, IContactMigrationParameters
	{
		public ContactMigrationParameters(FilePath filePath, JsonNode content)
			: base(filePath, content)
		{
		}

		public override ValueTask SaveAsync(Stream stream, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(stream);

			if (cancellationToken.IsCancellationRequested)
			{
				return ValueTask.FromCanceled(cancellationToken);
			}

			return SaveInternalAsync(stream);
		}

		private async ValueTask SaveInternalAsync(Stream stream)
		{
			Utf8JsonWriter jsonWriter = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = false });
			// Disposing the writer flushes the buffered JSON into the stream; the stream itself is
			// left open for the caller.
			await using (jsonWriter.ConfigureAwait(false))
			{
				Content.WriteTo(jsonWriter);
			}
		}
	}
}
