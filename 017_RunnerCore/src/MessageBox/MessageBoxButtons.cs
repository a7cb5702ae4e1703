namespace Runner.Core.MessageBox
{
	/// <summary>
	/// The set of buttons a message box offers: Ok alone, or Yes and No.
	/// </summary>
	public enum MessageBoxButtons
	{
		Ok,
		YesNo
	}
}
