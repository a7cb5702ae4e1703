using Runner.Core.RobotLaunch;
using TaskStatus = Runner.Core.Statuses.TaskStatus;

namespace Runner.Core.Contacts
{
	/// <summary>
	/// A contact that runs a robot project: its status follows the robot, and its launches are
	/// kept in the contact's launches folder.
	/// </summary>
	public interface ITaskContact : IContact
	{
		TaskStatus Status { get; }

		/// <summary>Launches of the project, newest last; the running launch is the last one.</summary>
		List<IRobotLaunch> Launches { get; set; }

		DateTime LastLaunchDateTime { get; set; }

		/// <summary>Whether the robot's step log (connection log) goes to the chat and history.</summary>
		bool WriteRobotStepsToHistory { get; set; }

		/// <summary>Full path of the project file (.pixproj or .zip) the robot runs.</summary>
		string ProjectFilename { get; set; }

		/// <summary>Ready to run.</summary>
		void SetReadyStatus();

		/// <summary>The last run was stopped by the user.</summary>
		void SetCanceledStatus();

		/// <summary>The last run finished.</summary>
		void SetCompleteStatus();

		/// <summary>The last run ended with an error.</summary>
		void SetFailedStatus();

		/// <summary>The robot runs.</summary>
		void SetRunningStatus();

		/// <summary>The robot waits for the user's answer (a MessageBox or InputBox step): Paused.</summary>
		void SetWaitingStatus();

		/// <summary>The contact cannot run because its settings or project could not be loaded: NotLoaded.</summary>
		void SetInactiveStatus();
	}
}
