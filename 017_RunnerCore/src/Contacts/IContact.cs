using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts
{
	/// <summary>
	/// An entry of the contact list: the Runner itself, a task, a master connection, a remote task
	/// run or a plug-in contact. Each has its own folder of files under the Runner's data folder.
	/// </summary>
	public interface IContact
	{
		/// <summary>Identifies the contact and names its folder.</summary>
		Guid Guid { get; }

		/// <summary>Name and icon letters shown in the list.</summary>
		ContactDisplayStyle DisplayStyle { get; set; }

		/// <summary>The contact's folder and files; null until <see cref="BuildPaths"/> runs.</summary>
		ContactPaths Paths { get; }

		/// <summary>Works out <see cref="Paths"/> from the contact's kind and Guid.</summary>
		void BuildPaths();
	}
}
