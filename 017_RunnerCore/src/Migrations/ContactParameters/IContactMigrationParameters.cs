using System.Text.Json.Nodes;

namespace Runner.Core.Migrations.ContactParameters
{
	/// <summary>
	/// A contact's parameters.json loaded for migration, its content a mutable JSON tree.
	/// </summary>
	public interface IContactMigrationParameters : IContactMigrationObject<JsonNode>
	{
	}
}
