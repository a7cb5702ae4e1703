using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;
using Runner.Core.Util;

namespace Runner.Core.Contacts.Runner
{
	/// <summary>
	/// The Runner itself, always first in the list: the user talks to it and it reports on all
	/// robots. Its Guid is the reserved <see cref="ReservedGuids.RunnerContactGuid"/>.
	/// </summary>
	public sealed class RunnerContact : IContact
	{
		/// <summary>The Runner's folder under the data folder.</summary>
		internal const string ContactsFolderName = "Runner";

		[JsonIgnore]
		public Guid Guid => ReservedGuids.RunnerContactGuid;

		public ContactDisplayStyle DisplayStyle { get; set; } = new();

		[JsonIgnore]
		public ContactPaths Paths { get; private set; } = null!;

		/// <inheritdoc />
		public void BuildPaths()
		{
			Paths = new ContactPaths(ContactsFolderName);
		}
	}
}
