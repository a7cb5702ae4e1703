/*
 * Greets the user back when the Runner is greeted. Word templates in English, Russian, Spanish and
 * Portuguese trigger it, and GetAnswer gives the greeting in the user's language, falling back to
 * English.
 */
using Runner.Core.Settings;

namespace Runner.Core.Models.ChatCommands.TalkingCommands;

/// <summary>
/// "Hello" to the Runner: it greets back.
/// </summary>
public class SayHelloCommand : TalkingCommandBase
{
    /// <summary>
    /// Short greetings such as "hi" and "oi" are Word templates, unlike the CharactersChain phrases
    /// of AskHowAreYouCommand.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("hello", CommandTemplateType.Word),
        new("hi", CommandTemplateType.Word),
        new("hey", CommandTemplateType.Word),
        new("привет", CommandTemplateType.Word),
        new("здравствуйте", CommandTemplateType.Word),
        new("hola", CommandTemplateType.Word),
        new("olá", CommandTemplateType.Word),
        new("oi", CommandTemplateType.Word),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string GetAnswer(Language language) => language switch
    {
        Language.Russian => "Привет! Я готов запускать ваших роботов.",
        Language.Spanish => "¡Hola! Estoy listo para ejecutar sus robots.",
        Language.Portuguese => "Olá! Estou pronto para executar os seus robôs.",
        _ => "Hello! I am ready to run your robots.",
    };
}
