namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// What custom contacts may know of the Runner's state: the master the Runner is connected to.
	/// One instance is shared; it is updated and handed to the contacts on every connect and
	/// disconnect.
	/// </summary>
	public class CustomContactEnvironmentData
	{
		private static readonly CustomContactEnvironmentData Instance = new();

		private CustomContactEnvironmentData()
		{
		}

		/// <summary>Address of the connected master; null when none is connected.</summary>
		public string? ConnectedMasterAddress { get; set; }

		/// <summary>User signed in to the connected master; null when none is connected.</summary>
		public string? ConnectedMasterUsername { get; set; }

		public static CustomContactEnvironmentData GetInstance() => Instance;
	}
}
