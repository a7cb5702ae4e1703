using System.Diagnostics.CodeAnalysis;

namespace Runner.Core.Migrations
{
	/// <summary>
	/// One change brought to contact files of the kinds it recognises.
	/// </summary>
	public interface IContactMigration
	{
		/// <summary>
		/// Tells whether this migration handles the object; false for null.
		/// </summary>
		bool CanMigrate([NotNullWhen(returnValue: true)] IContactMigrationObject? obj);

		/// <summary>
		/// Changes the object's content in place. Saving is left to the caller.
		/// </summary>
		ValueTask ApplyAsync(IContactMigrationObject obj, CancellationToken cancellationToken = default);
	}
}
