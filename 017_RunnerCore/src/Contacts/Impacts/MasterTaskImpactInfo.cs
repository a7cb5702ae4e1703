using Runner.Core.Statuses;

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

		/// <summary>The state of the task's last run on the master.</summary>
		public MasterTaskImpactStatus Status { get; set; }

		/// <summary>A run's state as the master names it: Available, Waiting, Working or Finished.</summary>
		public static MasterTaskImpactStatus StatusOf(string? masterStatus) => masterStatus switch
		{
			"Waiting" => MasterTaskImpactStatus.Waiting,
			"Working" => MasterTaskImpactStatus.Working,
			"Finished" => MasterTaskImpactStatus.TaskFinished,
			_ => MasterTaskImpactStatus.Available
		};
	}
}
