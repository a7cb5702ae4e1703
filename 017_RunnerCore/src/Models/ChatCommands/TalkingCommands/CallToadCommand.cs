/*
 * Replies with a croak when the toad is called, in Russian, Spanish or Portuguese by the user's
 * language, and in English for any other.
 */
using Runner.Core.Settings;

namespace Runner.Core.Models.ChatCommands.TalkingCommands;

/// <summary>
/// Calling the toad: the Runner croaks back.
/// </summary>
public class CallToadCommand : TalkingCommandBase
{
    /// <summary>
    /// Single words in English, Russian (two forms) and Spanish, given as Word templates.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("toad", CommandTemplateType.Word),
        new("жаба", CommandTemplateType.Word),
        new("жабка", CommandTemplateType.Word),
        new("sapo", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string GetAnswer(Language language) => language switch
    {
        Language.Russian => "Ква-ква! 🐸",
        Language.Spanish => "¡Croac, croac! 🐸",
        Language.Portuguese => "Croc, croc! 🐸",
        _ => "Croak, croak! 🐸",
    };
}
