using Runner.Core.Contacts.Connections;
using Runner.Core.Contacts.Visual;

namespace Runner.Core.Contacts.OldData
{
	/// <summary>
	/// The editable fields of a master connection contact as they were before an edit: tells
	/// whether the edit changed anything and puts the old values back when saving it fails.
	/// </summary>
	public class OldMasterConnectionData
	{
		private string _iconLetters = string.Empty;
		private string _address = string.Empty;
		private string _login = string.Empty;
		private string _passwordHash = string.Empty;
		private bool _autoConnect;

		/// <summary>The display name before the edit.</summary>
		public string DisplayName { get; private set; } = string.Empty;

		public void CloneData(MasterConnectionContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			DisplayName = contact.DisplayStyle?.DisplayName ?? string.Empty;
			_iconLetters = contact.DisplayStyle?.IconLetters ?? string.Empty;
			_address = contact.Address;
			_login = contact.Login;
			_passwordHash = contact.PasswordHash;
			_autoConnect = contact.AutoConnect;
		}

		/// <summary>True when the contact has the stored values, or is null (the edit was cancelled).</summary>
		public bool CompareData(MasterConnectionContact? contact)
		{
			return contact is null
				|| (DisplayName == (contact.DisplayStyle?.DisplayName ?? string.Empty)
					&& _iconLetters == (contact.DisplayStyle?.IconLetters ?? string.Empty)
					&& _address == contact.Address
					&& _login == contact.Login
					&& _passwordHash == contact.PasswordHash
					&& _autoConnect == contact.AutoConnect);
		}

		public void RestoreContact(MasterConnectionContact contact)
		{
			ArgumentNullException.ThrowIfNull(contact);

			contact.DisplayStyle ??= new ContactDisplayStyle();
			contact.DisplayStyle.DisplayName = DisplayName;
			contact.DisplayStyle.IconLetters = _iconLetters;
			contact.Address = _address;
			contact.Login = _login;
			contact.PasswordHash = _passwordHash;
			contact.AutoConnect = _autoConnect;
		}
	}
}
