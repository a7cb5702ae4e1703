// Stand-in for the MessageBox.Avalonia package (not served by any registry): the factory its callers use.
using Avalonia.Controls;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia;

public static class MessageBoxManager
{
    public static IMsBox<ButtonResult> GetMessageBoxStandard(
        string title,
        string text,
        ButtonEnum buttons = ButtonEnum.Ok,
        Icon icon = Icon.None,
        WindowStartupLocation startupLocation = WindowStartupLocation.CenterScreen)
    {
        return new MessageBoxStandard(title, text, buttons, icon, startupLocation);
    }
}
