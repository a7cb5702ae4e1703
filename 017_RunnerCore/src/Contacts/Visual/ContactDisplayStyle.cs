using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Runner.Core.Contacts.Visual
{
	/// <summary>
	/// How a contact looks in the list: its name and the letters drawn on its icon. Raises
	/// PropertyChanged, so views follow changes made on the model.
	/// </summary>
	public class ContactDisplayStyle : INotifyPropertyChanged
	{
		private string _displayName = string.Empty;
		private string _iconLetters = string.Empty;

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>The contact's name; unique in the list.</summary>
		public string DisplayName
		{
			get => _displayName;
			set => SetField(ref _displayName, value ?? string.Empty);
		}

		/// <summary>Up to <see cref="ContactHelper.MaxIconCharactersLength"/> letters for the icon; may be empty.</summary>
		public string IconLetters
		{
			get => _iconLetters;
			set => SetField(ref _iconLetters, value ?? string.Empty);
		}

		private void SetField(ref string field, string value, [CallerMemberName] string propertyName = "")
		{
			if (field == value)
			{
				return;
			}

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
