namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// Who a custom contact's message comes from.
	/// </summary>
	public enum CustomContactMessageType
	{
		/// <summary>Typed by the user and passed to the contact.</summary>
		User,
		/// <summary>Sent by the contact.</summary>
		Contact,
		/// <summary>An error the contact reports.</summary>
		Error
	}
}
