using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// Base class of plug-in contacts. A plug-in assembly in the custom-contacts folder
	/// (<see cref="ContactPaths.CustomContactsFolder"/>) holds public classes derived from this one,
	/// with a parameterless constructor; the Runner creates one contact per class. The plug-in sets
	/// its name, icon letters and texts (in its constructor or <see cref="Init"/>), answers the
	/// user in <see cref="Execute"/> and talks back with <see cref="SendMessage"/>.
	/// </summary>
	public abstract class CustomContact : IContact
	{
		/// <summary>Folder of these contacts under the data folder's Contacts folder.</summary>
		internal const string ContactsFolderName = "Custom";

		/// <summary>Raised for each message the contact sends to the chat.</summary>
		public event EventHandler<CustomContactInputData>? MessageSent;

		/// <summary>Given by the stored init data (see <see cref="SetInitData"/>).</summary>
		public Guid Guid { get; private set; }

		public ContactDisplayStyle DisplayStyle { get; set; } = new();

		public ContactPaths Paths { get; private set; } = null!;

		public string? Description { get; protected set; }

		/// <summary>Text shown when the contact is selected.</summary>
		public string? SelectedContactRepresentation { get; protected set; }

		/// <summary>Sender shown with the hello messages; empty for the contact's name.</summary>
		public string? From { get; protected set; }

		/// <summary>Messages the contact greets the user with when it is added to the list.</summary>
		public IEnumerable<string>? HelloMessages { get; protected set; }

		/// <summary>Full name of the plug-in class.</summary>
		public string ClassName => GetType().FullName ?? GetType().Name;

		/// <summary>Names the plug-in class across runs: "assembly:class".</summary>
		public string StoredUniqueObjectName => $"{GetType().Assembly.GetName().Name}:{ClassName}";

		/// <summary>The Runner's state as last handed over (see <see cref="FillEnvironmentData"/>).</summary>
		protected CustomContactEnvironmentData? EnvironmentData { get; private set; }

		/// <summary>Takes the stored Guid; fills in the init data's class name if it has none.</summary>
		public void SetInitData(CustomContactInitData initData)
		{
			ArgumentNullException.ThrowIfNull(initData);

			if (initData.Guid == Guid.Empty)
			{
				initData.Guid = Guid.NewGuid();
			}

			if (string.IsNullOrEmpty(initData.StoredUniqueObjectName))
			{
				initData.StoredUniqueObjectName = StoredUniqueObjectName;
			}

			Guid = initData.Guid;
		}

		/// <summary>Prepares the contact once its Guid is known; may be called more than once.</summary>
		public virtual void Init()
		{
		}

		/// <inheritdoc />
		public void BuildPaths()
		{
			Paths = new ContactPaths(Path.Combine("Contacts", ContactsFolderName, Guid.ToString()));
		}

		/// <summary>Takes the Runner's state; also an event handler of master connection changes.</summary>
		public void FillEnvironmentData(object? sender, CustomContactEnvironmentData environmentData)
		{
			EnvironmentData = environmentData;
			OnEnvironmentDataChanged();
		}

		/// <summary>Handles a message of the user; the contact answers through <see cref="SendMessage"/>.</summary>
		public abstract Task Execute(CustomContactInputData inputData);

		/// <summary>Called after <see cref="EnvironmentData"/> changed.</summary>
		protected virtual void OnEnvironmentDataChanged()
		{
		}

		/// <summary>Sends a message to the contact's chat.</summary>
		protected void SendMessage(string text, CustomContactMessageType messageType = CustomContactMessageType.Contact)
		{
			MessageSent?.Invoke(this, new CustomContactInputData(Guid, text, messageType));
		}
	}
}
