/*
 * Rewrites outdated TypeString values inside a parameters JSON tree. It accepts any object
 * implementing IContactMigrationParameters and walks every
 * Collections[*].ScriptParameters[*].Parameter object. A TypeString is replaced only when it
 * exactly matches a key in the rename table; all other values stay untouched. Edits are made in
 * place and nothing is saved here.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace Runner.Core.Migrations.ContactParameters
{
	public sealed class ContactParametersDeprecatedTypeStringMigration : IContactMigration
	{
		private static class PropertyNames
		{
			internal const string Collections = "Collections";
			internal const string ScriptParameters = "ScriptParameters";
			internal const string Parameter = "Parameter";
			internal const string TypeString = "TypeString";
		}

		/// <summary>
		/// Old-to-new type name table; keys must match exactly, including case.
		/// </summary>
		private static readonly Dictionary<string, string> _deprecatedTypeNames = new Dictionary<string, string>(StringComparer.Ordinal)
		{
			["BR.Core.DirectoryPath"] = "Evvivio.Common.DirectoryPath",
			["BR.Core.FilePath"] = "Evvivio.Common.FilePath"
		};

		/// <inheritdoc />
		public bool CanMigrate([NotNullWhen(returnValue: true)] IContactMigrationObject? obj)
		{
			return obj is IContactMigrationParameters;
		}

		/// <inheritdoc />
		public ValueTask ApplyAsync(IContactMigrationObject obj, CancellationToken cancellationToken = default)
		{
			ArgumentNullException.ThrowIfNull(obj);

			if (!CanMigrate(obj))
			{
				throw new ArgumentException("This migration cannot handle the specified object.", nameof(obj));
			}

			cancellationToken.ThrowIfCancellationRequested();

			// The join pairs each Parameter object with its new name and drops the rest. A missing
			// TypeString gives null, which the join never matches, and an unlisted name finds no
			// key. For example, a parameter whose TypeString equals one of the table's keys gets
			// that key's mapped value written back.
			foreach ((JsonObject parameter, string typeString) in from parameter in EnumerateParameters(((IContactMigrationParameters)obj).Content)
													select (parameter, typeString: parameter[PropertyNames.TypeString]?.GetValue<string>()) into tuple
													join pair in _deprecatedTypeNames on tuple.typeString equals pair.Key
													select (tuple.parameter, typeString: pair.Value))
			{
				cancellationToken.ThrowIfCancellationRequested();

				parameter[PropertyNames.TypeString] = typeString;
			}

			return ValueTask.CompletedTask;
		}

		private static IEnumerable<JsonObject> EnumerateParameters(JsonNode rootNode)
		{
			// A missing or null Collections property ends the walk with no parameters at all.
			JsonArray? collectionsArray = rootNode[PropertyNames.Collections]?.AsArray();

			if (collectionsArray is null)
			{
				yield break;
			}

			foreach (JsonNode? parameterCollectionNode in collectionsArray)
			{
				JsonArray? scriptParametersArray = parameterCollectionNode?[PropertyNames.ScriptParameters]?.AsArray();

				if (scriptParametersArray is not null)
				{
					foreach (JsonNode? scriptParameterNode in scriptParametersArray)
					{
						// Null entries and entries lacking ScriptParameters or Parameter are
						// skipped; a present Parameter must be a JSON object, since AsObject
						// throws otherwise.
						JsonNode? parameterNode = scriptParameterNode?[PropertyNames.Parameter];

						if (parameterNode is not null)
						{
							yield return parameterNode.AsObject();
						}
					}
				}
			}
		}
	}
}
