using Runner.Core.Contacts.Paths;

namespace Runner.Core.Contacts.Tasks
{
	/// <summary>
	/// A task contact for a project downloaded from a master server. The project file is kept in
	/// the contact's project folder; the master data it came with is stored alongside.
	/// </summary>
	public class MasterTaskContact : TaskContactBase
	{
		/// <summary>Folder of these contacts under the data folder's Contacts folder.</summary>
		internal const string ContactsFolderName = "MasterTasks";

		/// <summary>Guid of the master connection contact the project was picked through.</summary>
		public Guid MasterConnectionContactGuid { get; set; }

		/// <summary>Guid of the master connection the task belongs to, as the master projects window sets it.</summary>
		public Guid MasterConnectionGuid { get; set; }

		/// <summary>Name of the master connection contact at download time (shown with the task).</summary>
		public string StoredMasterConnectionName { get; set; } = string.Empty;

		/// <summary>Id of the project on the master.</summary>
		public long StoredMasterProjectId { get; set; }

		/// <summary>Name of the project on the master.</summary>
		public string StoredMasterProjectName { get; set; } = string.Empty;

		/// <summary>Version of the downloaded project; may be empty.</summary>
		public string Version { get; set; } = string.Empty;

		/// <summary>When the project file was last downloaded.</summary>
		public DateTime DownloadDateTime { get; set; }

		/// <inheritdoc />
		public override void BuildPaths()
		{
			Paths = new TaskContactPaths(Path.Combine("Contacts", ContactsFolderName, Guid.ToString()));
		}
	}
}
