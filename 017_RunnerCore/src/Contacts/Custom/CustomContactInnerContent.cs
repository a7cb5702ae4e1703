namespace Runner.Core.Contacts.Custom
{
	/// <summary>
	/// One piece of a custom contact message (a paragraph or a file path, for instance).
	/// </summary>
	public class CustomContactInnerContent
	{
		public CustomContactInnerContent(string text)
		{
			Text = text ?? string.Empty;
		}

		public string Text { get; }
	}
}
