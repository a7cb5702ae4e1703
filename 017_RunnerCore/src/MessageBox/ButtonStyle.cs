/*
 * Describes one dialog button: the result it reports when pressed, plus optional caption text and
 * image bytes.
 */
namespace Runner.Core.MessageBox
{
	public class ButtonStyle
	{
		public Util.DialogResult ButtonEnum { get; set; } = Util.DialogResult.Cancel;

		public ButtonStyle(Util.DialogResult buttonEnum, string text = null, byte[] imageBytes = null)
		{
			Text = text;
			ImageBytes = imageBytes;
			ButtonEnum = buttonEnum;
		}

		public string Text { get; set; }

		public byte[] ImageBytes { get; set; }
	}
}
