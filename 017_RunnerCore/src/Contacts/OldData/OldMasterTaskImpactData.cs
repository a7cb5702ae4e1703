using Runner.Core.Contacts.Impacts;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.OldData
{
	/// <summary>
	/// The editable fields of a task impact contact as they were before an edit: tells whether the
	/// edit changed anything and puts the old values back when saving it fails.
	/// </summary>
	public class OldMasterTaskImpactData
	{
		private string _displayName = string.Empty;
		private string _iconLetters = string.Empty;
		private string _description = string.Empty;
		private bool _nameWasChangedByUser;

		public void CloneData(MasterTaskImpactContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			_displayName = contact.DisplayStyle?.DisplayName ?? string.Empty;
			_iconLetters = contact.DisplayStyle?.IconLetters ?? string.Empty;
			_description = contact.Description;
			_nameWasChangedByUser = contact.NameWasChangedByUser;
		}

		/// <summary>True when the contact has the stored values, or is null (the edit was cancelled).</summary>
		public bool CompareData(MasterTaskImpactContact? contact)
		{
			return contact is null
				|| (_displayName == (contact.DisplayStyle?.DisplayName ?? string.Empty)
					&& _iconLetters == (contact.DisplayStyle?.IconLetters ?? string.Empty)
					&& _description == contact.Description);
		}

		public void RestoreContact(MasterTaskImpactContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			contact.DisplayStyle ??= new ContactDisplayStyle();
			contact.DisplayStyle.DisplayName = _displayName;
			contact.DisplayStyle.IconLetters = _iconLetters;
			contact.Description = _description;
			contact.NameWasChangedByUser = _nameWasChangedByUser;
		}
	}
}
