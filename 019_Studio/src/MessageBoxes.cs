/*
 * Thin wrappers over MsBox.Avalonia that show standard message boxes as modal dialogs of a window
 * and return the button that was clicked.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace Studio;

internal static class MessageBoxes
{
	/// <summary>
	/// The box is centered on the owner when one is given, otherwise on the screen.
	/// </summary>
	internal static Task<ButtonResult> ShowAsync(Window owner, string message, string caption = "", ButtonEnum buttonEnum = ButtonEnum.Ok, Icon icon = Icon.None)
	{
		return MessageBoxManager
			.GetMessageBoxStandard(caption, message, buttonEnum, icon, owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner)
			.ShowWindowDialogAsync(owner);
	}

	internal static Task<ButtonResult> ShowErrorAsync(Window owner, string message, string caption)
	{
		return ShowAsync(owner, message, caption, ButtonEnum.Ok, Icon.Error);
	}
}
