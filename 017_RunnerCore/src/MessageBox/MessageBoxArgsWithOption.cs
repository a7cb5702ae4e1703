namespace Runner.Core.MessageBox
{
	/// <summary>
	/// Message box args that add a single extra option button.
	/// </summary>
	public sealed class MessageBoxArgsWithOption : MessageBoxArgs
	{
		/// <summary>
		/// Text for option button.
		/// </summary>
		public string OptionHeader { get; set; }
	}
}
