/*
 * Answers a "how are you" question with a short reply. Phrase templates in English, Russian,
 * Spanish and Portuguese trigger it, and GetAnswer picks the reply text by the user's language,
 * with English for any language not listed.
 */
using Runner.Core.Settings;

namespace Runner.Core.Models.ChatCommands.TalkingCommands;

/// <summary>
/// "How are you?" to the Runner: it says how it is.
/// </summary>
public class AskHowAreYouCommand : TalkingCommandBase
{
    /// <summary>
    /// Phrases are CharactersChain templates. Spanish appears both with and without the accent on
    /// "cómo", so either spelling matches.
    /// </summary>
    private static readonly CommandTemplate[] Templates =
    [
        new("how are you", CommandTemplateType.CharactersChain),
        new("как дела", CommandTemplateType.CharactersChain),
        new("как ты", CommandTemplateType.CharactersChain),
        new("qué tal", CommandTemplateType.CharactersChain),
        new("cómo estás", CommandTemplateType.CharactersChain),
        new("como estás", CommandTemplateType.CharactersChain),
        new("tudo bem", CommandTemplateType.CharactersChain),
    ];

    /// <inheritdoc />
    public override IEnumerable<CommandTemplate> CommandTemplates => Templates;

    /// <inheritdoc />
    protected override string GetAnswer(Language language) => language switch
    {
        Language.Russian => "Всё отлично, спасибо! Жду новых задач.",
        Language.Spanish => "¡Muy bien, gracias! Esperando nuevas tareas.",
        Language.Portuguese => "Tudo ótimo, obrigado! À espera de novas tarefas.",
        _ => "Fine, thank you! Waiting for new tasks.",
    };
}
