namespace Runner.Core.Contacts
{
	/// <summary>
	/// A contact that stands for a connection to a server (a master connection).
	/// </summary>
	public interface IConnectionContact : IContact
	{
	}
}
