namespace Runner.Core.Contacts.Tasks
{
	/// <summary>
	/// What a master task contact is made from: the master project picked in the master projects
	/// window, with the project file's bytes when they were downloaded.
	/// </summary>
	public class MasterTaskInfo
	{
		/// <summary>The master connection contact the project was picked through.</summary>
		public Guid MasterConnectionContactGuid { get; set; }

		/// <summary>Goes to <see cref="MasterTaskContact.MasterConnectionGuid"/>.</summary>
		public Guid MasterConnectionGuid { get; set; }

		/// <summary>Display name of the master connection contact.</summary>
		public string MasterConnectionName { get; set; } = string.Empty;

		public long ProjectId { get; set; }

		/// <summary>Name of the project on the master; the contact's default name.</summary>
		public string ProjectName { get; set; } = string.Empty;

		public string? Version { get; set; }

		/// <summary>The project file (.zip); null or empty when there is no file on the master.</summary>
		public byte[]? Project { get; set; }
	}
}
