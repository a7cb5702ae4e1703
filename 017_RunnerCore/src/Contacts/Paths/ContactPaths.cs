namespace Runner.Core.Contacts.Paths
{
	/// <summary>
	/// Where a contact's files live. Every contact has a folder of its own under the Runner's data
	/// folder, holding its settings file and its history folder.
	/// </summary>
	public class ContactPaths
	{
		/// <summary>Environment setting that moves the Runner's data folder.</summary>
		public const string DataFolderVariable = "EVVIVIO_RUNNER_DATA_DIR";

		/// <summary>Name of the settings file in every contact's folder.</summary>
		internal const string SettingsFileName = "contact.json";

		/// <param name="path">The contact's folder, relative to <see cref="DataFolder"/>.</param>
		public ContactPaths(string path)
		{
			ArgumentException.ThrowIfNullOrWhiteSpace(path);

			Path = path;
			ContactPath = System.IO.Path.Combine(DataFolder, path);
			HistoryFolder = System.IO.Path.Combine(ContactPath, "History");
			ContactSettingsFilename = System.IO.Path.Combine(ContactPath, SettingsFileName);
		}

		/// <summary>
		/// The Runner's data folder: the folder named by <see cref="DataFolderVariable"/> when it is
		/// set, otherwise EvvivioRpa/Runner in the user's local application data. Read on each call.
		/// </summary>
		public static string DataFolder
		{
			get
			{
				string? folder = Environment.GetEnvironmentVariable(DataFolderVariable);
				if (!string.IsNullOrWhiteSpace(folder))
				{
					return folder;
				}

				return System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
					"EvvivioRpa",
					"Runner");
			}
		}

		/// <summary>Folder the plug-in assemblies of custom contacts are loaded from.</summary>
		public static string CustomContactsFolder => System.IO.Path.Combine(DataFolder, "CustomContacts");

		/// <summary>The contact's folder relative to the data folder; unique per contact.</summary>
		public string Path { get; }

		/// <summary>Full path of the contact's folder (its parameters.json lives here too).</summary>
		public string ContactPath { get; }

		/// <summary>Folder of the contact's chat history.</summary>
		public string HistoryFolder { get; }

		/// <summary>The contact's settings file (JSON).</summary>
		public string ContactSettingsFilename { get; }
	}
}
