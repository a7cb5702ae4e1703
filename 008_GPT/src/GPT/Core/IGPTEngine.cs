/*
 * Defines a text model engine: completion with tunable options and an optional system context, a
 * connection check, and helpers that extract entities, summarise text against questions, and
 * classify text into supplied classes.
 */
using GPT.Core.Models;

namespace GPT.Core;

public interface IGPTEngine
{
    Task<string> CompleteQuery(string query, GPTQueryOptions options,
        string systemContext = null,
        CancellationToken cancellationToken = default);

    Task<bool> IsConnectionEstablished(CancellationToken cancellationToken = default);

    Task<Dictionary<string, string>> ExtractEntitiesFromText(string text, Dictionary<string, string> entitites,
        CancellationToken cancellationToken = default);

    Task<string> SummaryText(string text, string questions, CancellationToken cancellationToken = default);

    Task<ClassificationResult> ClassifyText(string text, Dictionary<string, string> classes,
        CancellationToken cancellationToken = default);
}
