namespace Runner.Core.Contacts
{
	/// <summary>
	/// A contact that stands for a remote task run on a server (a task impact).
	/// </summary>
	public interface IImpactContact : IContact
	{
	}
}
