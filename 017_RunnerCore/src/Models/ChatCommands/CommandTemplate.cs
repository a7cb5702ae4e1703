namespace Runner.Core.Models.ChatCommands;

/// <summary>
/// One text that makes a chat message a command.
/// </summary>
public class CommandTemplate
{
    public CommandTemplate(string text, CommandTemplateType type)
    {
        Text = text;
        Type = type;
    }

    public string Text { get; }

    public CommandTemplateType Type { get; }
}
