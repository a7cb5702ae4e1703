namespace Runner.Core.Contacts.Paths
{
	/// <summary>
	/// Paths of a task contact: besides the common ones, the folders of its launches, of a
	/// downloaded project and of the project kept for rollback.
	/// </summary>
	public class TaskContactPaths : ContactPaths
	{
		/// <inheritdoc />
		public TaskContactPaths(string path)
			: base(path)
		{
			LaunchesFolder = System.IO.Path.Combine(ContactPath, "Launches");
			ProjectFolder = System.IO.Path.Combine(ContactPath, "Project");
			RollbackFolder = System.IO.Path.Combine(ContactPath, "Rollback");
		}

		/// <summary>Folder of the launch records (one JSON file per launch).</summary>
		public string LaunchesFolder { get; }

		/// <summary>Folder a project downloaded from a master is kept in.</summary>
		public string ProjectFolder { get; }

		/// <summary>Folder of the project that an update replaced, with its version.</summary>
		public string RollbackFolder { get; }
	}
}
