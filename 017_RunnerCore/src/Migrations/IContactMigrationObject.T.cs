namespace Runner.Core.Migrations
{
	/// <summary>
	/// Typed view of a migration object. The untyped Content is forwarded to the typed one.
	/// </summary>
	public interface IContactMigrationObject<out T> : IContactMigrationObject
	{
		/// <summary>
		/// Gets the content of the migration object.
		/// </summary>
		T Content { get; }

		/// <inheritdoc />
		object IContactMigrationObject.Content => Content;
	}
}
