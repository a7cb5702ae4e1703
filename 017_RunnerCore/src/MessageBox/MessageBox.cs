using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Generic;
using System.Reactive;

namespace Runner.Core.MessageBox
{
	/// <summary>
	/// Base dialog model. Text and Title raise change notifications through the ReactiveUI source
	/// generator, while the other properties do not.
	/// </summary>
	public abstract partial class MessageBox : ReactiveObject
	{
		public MessageBox(string title = null, string text = null, MessageBoxButtons buttonEnum = MessageBoxButtons.Ok, IEnumerable<ButtonStyle> buttonStyles = null)
		{
			Title = title;
			Text = text;
			ButtonEnum = buttonEnum;
			ButtonStyles = buttonStyles;
			CloseCommand = ReactiveCommand.Create<Util.DialogResult>(result => DialogResult = result);
		}

		public MessageBoxButtons ButtonEnum { get; set; }

		[Reactive]
		public partial string Text { get; set; }

		[Reactive]
		public partial string Title { get; set; }

		public Util.DialogResult DialogResult { get; set; }

		/// <summary>
		/// Takes the pressed button's result as DialogResult.
		/// </summary>
		public ReactiveCommand<Util.DialogResult, Unit> CloseCommand { get; }

		/// <summary>
		/// Null means the view uses the buttons implied by ButtonEnum.
		/// </summary>
		public IEnumerable<ButtonStyle> ButtonStyles { get; set; }
	}
}
