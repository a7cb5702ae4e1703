namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// A message between the user and a custom contact: the user's text passed to
	/// <see cref="CustomContact.Execute"/>, or a message the contact sends back through
	/// <see cref="CustomContact.MessageSent"/>.
	/// </summary>
	public class CustomContactInputData
	{
		public CustomContactInputData(Guid contactGuid, string text, CustomContactMessageType messageType)
		{
			ContactGuid = contactGuid;
			Text = text ?? string.Empty;
			MessageType = messageType;
		}

		/// <summary>The custom contact the message belongs to.</summary>
		public Guid ContactGuid { get; }

		public string Text { get; }

		public CustomContactMessageType MessageType { get; }

		public DateTime DateTime { get; } = DateTime.Now;

		/// <summary>Further pieces of the message besides <see cref="Text"/>.</summary>
		public List<CustomContactInnerContent> AllContent { get; set; } = [];
	}
}
