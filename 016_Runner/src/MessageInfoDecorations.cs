/*
 * Produces the sender caption for a message and decides whether to show it: the self alias gets an
 * empty caption and is hidden, and command execution messages are hidden whatever their alias.
 */
using Runner.Core.Models.Messages;
using Runner.Core.Models.Messages.MessagesManagement;
using Runner.Core.ViewModels;
using Runner.LocalizationUI;

namespace Runner;

internal static class MessageInfoDecorations
{
    internal static string? GetSenderName(string? senderAlias, IMessage message)
    {
        if (senderAlias == MessageSenderViewModel.SelfUserAlias)
        {
            return string.Empty;
        }
        // A null alias falls back to the name of the sender type enum.
        senderAlias ??= message.SenderType.ToString();
        return $"{Resources.Message_DateTime_MessageFrom} {senderAlias}";
    }
    internal static bool GetSenderVisibility(string? senderAlias, IMessage message)
    {
        if (senderAlias == MessageSenderViewModel.SelfUserAlias || message.SenderType == MessageSenderType.CommandExecution)
        {
            return false;
        }
        return true;
    }
}
