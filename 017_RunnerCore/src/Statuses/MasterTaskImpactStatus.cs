namespace Runner.Core.Statuses
{
	/// <summary>
	/// State of a remote task run ("task impact") on a master server, as its contact shows it.
	/// </summary>
	public enum MasterTaskImpactStatus
	{
		/// <summary>The task is on the master and can be started.</summary>
		Available,
		/// <summary>A run was asked for and waits in the master's queue.</summary>
		Waiting,
		/// <summary>The run is in progress.</summary>
		Working,
		/// <summary>The last run has ended.</summary>
		TaskFinished,
		/// <summary>The master no longer lists the task; the contact goes at the next update.</summary>
		Removed
	}
}
