using Runner.Core.Contacts.Paths;

namespace Runner.Core.Contacts.Tasks
{
	/// <summary>
	/// A task contact for a project on this computer; <see cref="TaskContactBase.ProjectFilename"/>
	/// points at the user's .pixproj or .zip file, which stays where it is.
	/// </summary>
	public class LocalTaskContact : TaskContactBase
	{
		/// <summary>Folder of these contacts under the data folder's Contacts folder.</summary>
		internal const string ContactsFolderName = "LocalTasks";

		/// <inheritdoc />
		public override void BuildPaths()
		{
			Paths = new TaskContactPaths(Path.Combine("Contacts", ContactsFolderName, Guid.ToString()));
		}
	}
}
