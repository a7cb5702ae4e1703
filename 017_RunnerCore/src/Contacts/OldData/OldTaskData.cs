using Runner.Core.Contacts.Tasks;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.OldData
{
	/// <summary>
	/// The editable fields of a task contact as they were before an edit: tells whether the edit
	/// changed anything and puts the old values back when saving it fails.
	/// </summary>
	public abstract class OldTaskData<TContact>
		where TContact : TaskContactBase
	{
		private string _iconLetters = string.Empty;
		private bool _writeRobotStepsToHistory;
		private string _projectFilename = string.Empty;

		/// <summary>The display name before the edit.</summary>
		public string DisplayName { get; private set; } = string.Empty;

		public void CloneData(TContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			DisplayName = contact.DisplayStyle?.DisplayName ?? string.Empty;
			_iconLetters = contact.DisplayStyle?.IconLetters ?? string.Empty;
			_writeRobotStepsToHistory = contact.WriteRobotStepsToHistory;
			_projectFilename = contact.ProjectFilename;
		}

		/// <summary>True when the contact has the stored values, or is null (the edit was cancelled).</summary>
		public bool CompareData(TContact? contact)
		{
			return contact is null
				|| (DisplayName == (contact.DisplayStyle?.DisplayName ?? string.Empty)
					&& _iconLetters == (contact.DisplayStyle?.IconLetters ?? string.Empty)
					&& _writeRobotStepsToHistory == contact.WriteRobotStepsToHistory
					&& _projectFilename == contact.ProjectFilename);
		}

		public void RestoreContact(TContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			contact.DisplayStyle ??= new ContactDisplayStyle();
			contact.DisplayStyle.DisplayName = DisplayName;
			contact.DisplayStyle.IconLetters = _iconLetters;
			contact.WriteRobotStepsToHistory = _writeRobotStepsToHistory;
			contact.ProjectFilename = _projectFilename;
		}
	}
}
