/*
 * Settings for showing a message box: message, header, button set, per-button styles and an image.
 */
using System.Collections.Generic;

namespace Runner.Core.MessageBox
{
	public class MessageBoxArgs
	{
		public string Message { get; set; }

		public string Header { get; set; }

		public MessageBoxButtons Buttons { get; set; }

		public IEnumerable<ButtonStyle> ButtonStyles { get; set; }

		public byte[] MessageBoxImage { get; set; }
	}
}
