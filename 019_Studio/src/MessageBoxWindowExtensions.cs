using Avalonia.Controls;
using MsBox.Avalonia.Enums;

namespace Studio;

/// <summary>The Studio's message boxes shown over a window.</summary>
internal static class MessageBoxWindowExtensions
{
    internal static Task<ButtonResult> ShowAsync(this Window owner, string text, string caption = "", ButtonEnum buttonEnum = ButtonEnum.Ok)
        => MessageBoxes.ShowAsync(owner, text, caption, buttonEnum);

    internal static Task<ButtonResult> ShowErrorAsync(this Window owner, string text, string caption = "")
        => MessageBoxes.ShowErrorAsync(owner, text, caption);
}
