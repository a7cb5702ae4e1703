using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;
using Runner.Core.Statuses;

namespace Runner.Core.Contacts.Impacts
{
	/// <summary>
	/// A remote task of a master server that the user can start and cancel from the Runner. The
	/// status comes from the master and is not stored. PropertyChanged tells view models when the
	/// status or the display style changes.
	/// </summary>
	public class MasterTaskImpactContact : IImpactContact, INotifyPropertyChanged
	{
		/// <summary>Folder of these contacts under the data folder's Contacts folder.</summary>
		internal const string ContactsFolderName = "TaskImpacts";

		private MasterTaskImpactStatus _masterTaskImpactStatus;
		private ContactDisplayStyle _displayStyle = new();

		public event PropertyChangedEventHandler? PropertyChanged;

		[JsonProperty]
		public Guid Guid { get; private set; } = Guid.NewGuid();

		public ContactDisplayStyle DisplayStyle
		{
			get => _displayStyle;
			set
			{
				if (ReferenceEquals(_displayStyle, value))
				{
					return;
				}

				_displayStyle = value;
				OnPropertyChanged();
			}
		}

		[JsonIgnore]
		public ContactPaths Paths { get; private set; } = null!;

		/// <summary>Guid of the master connection contact the task belongs to.</summary>
		public Guid MasterConnectionGuid { get; set; }

		/// <summary>The task's id on the master.</summary>
		public long IdInMaster { get; set; }

		/// <summary>The task's name on the master, as last read.</summary>
		public string TaskNameOnMaster { get; set; } = string.Empty;

		/// <summary>Set when the user renamed the contact; the master's name then no longer renames it.</summary>
		public bool NameWasChangedByUser { get; set; }

		public string Description { get; set; } = string.Empty;

		[JsonIgnore]
		public MasterTaskImpactStatus MasterTaskImpactStatus
		{
			get => _masterTaskImpactStatus;
			set
			{
				if (_masterTaskImpactStatus == value)
				{
					return;
				}

				_masterTaskImpactStatus = value;
				OnPropertyChanged();
			}
		}

		/// <summary>Set for a status change the chat should not announce; whoever announces clears it.</summary>
		[JsonIgnore]
		public bool NotNotifyAboutStatusShanges { get; set; }

		/// <summary>Whether the task's master connection is in the contact list.</summary>
		[JsonIgnore]
		public bool MasterIsFound { get; set; }

		/// <inheritdoc />
		public void BuildPaths()
		{
			Paths = new ContactPaths(Path.Combine("Contacts", ContactsFolderName, Guid.ToString()));
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
