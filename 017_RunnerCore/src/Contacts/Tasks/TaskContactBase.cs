using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Runner.Core.Contacts.Paths;
using Runner.Core.Contacts.Visual;
using Runner.Core.RobotLaunch;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Contacts.Tasks
{
	/// <summary>
	/// Common part of the task contacts (local and master projects). The status is not stored: it
	/// is worked out when contacts load and follows the robot afterwards. PropertyChanged tells
	/// view models when the status, the last launch time or the display style changes.
	/// </summary>
	public abstract class TaskContactBase : ITaskContact, INotifyPropertyChanged
	{
		private TaskStatus _status = TaskStatus.New;
		private DateTime _lastLaunchDateTime;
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

		/// <summary>A <see cref="TaskContactPaths"/> once <see cref="BuildPaths"/> has run.</summary>
		[JsonIgnore]
		public ContactPaths Paths { get; protected set; } = null!;

		[JsonIgnore]
		public TaskStatus Status
		{
			get => _status;
			private set
			{
				if (_status == value)
				{
					return;
				}

				_status = value;
				OnPropertyChanged();
			}
		}

		[JsonIgnore]
		public List<IRobotLaunch> Launches { get; set; } = [];

		public DateTime LastLaunchDateTime
		{
			get => _lastLaunchDateTime;
			set
			{
				if (_lastLaunchDateTime == value)
				{
					return;
				}

				_lastLaunchDateTime = value;
				OnPropertyChanged();
			}
		}

		public bool WriteRobotStepsToHistory { get; set; }

		public string ProjectFilename { get; set; } = string.Empty;

		/// <inheritdoc />
		public abstract void BuildPaths();

		public void SetReadyStatus() => Status = TaskStatus.Ready;

		public void SetCanceledStatus() => Status = TaskStatus.Canceled;

		public void SetCompleteStatus() => Status = TaskStatus.Complete;

		public void SetFailedStatus() => Status = TaskStatus.Failed;

		public void SetRunningStatus() => Status = TaskStatus.Running;

		/// <summary>The robot waits for the user: the status becomes Paused.</summary>
		public void SetWaitingStatus() => Status = TaskStatus.Paused;

		/// <summary>The contact cannot be run: the status becomes NotLoaded.</summary>
		public void SetInactiveStatus() => Status = TaskStatus.NotLoaded;

		/// <summary>Sets a status that has no setter of its own (New, NoFileInMaster …) while contacts load.</summary>
		internal void SetStatus(TaskStatus status) => Status = status;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
