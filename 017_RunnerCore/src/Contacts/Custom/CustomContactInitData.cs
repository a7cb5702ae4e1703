namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// What is stored for a custom contact between runs: its Guid (which names its folder and
	/// history) and the plug-in class it belongs to.
	/// </summary>
	public class CustomContactInitData
	{
		/// <summary>A new Guid for a contact met for the first time.</summary>
		public Guid Guid { get; set; } = Guid.NewGuid();

		/// <summary>The plug-in class's <see cref="CustomContact.StoredUniqueObjectName"/>.</summary>
		public string StoredUniqueObjectName { get; set; } = string.Empty;
	}
}
