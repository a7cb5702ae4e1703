namespace Runner.Core.Contacts.Impacts
{
	/// <summary>
	/// A remote task as a master lists it: what impact contacts are made from and matched with.
	/// </summary>
	public class MasterTaskImpactInfo
	{
		/// <summary>The task's id on the master.</summary>
		public long TaskId { get; set; }

		/// <summary>Guid of the master connection contact the task was listed through.</summary>
		public Guid MasterGuid { get; set; }

		public string TaskName { get; set; } = string.Empty;
	}
}
