/*
 * Splits text into chunks whose size is measured in cl100k_base GPT tokens. It first splits by
 * lines, and only regroups those lines into overlapping paragraphs when overlap is requested.
 */
using SharpToken;

namespace GPT.Core.Services;

internal static class TextChunkingService
{
    public const string EncodingName = "cl100k_base";

    public static List<string> SplitTextIntoChunks(
        string textDocument,
        int chunkSize,
        int overlapTokens = 0)
    {
        var encoder = GptEncoding.GetEncoding(EncodingName);

        var chunkCounter = new TextChunker.TokenCounter(input => encoder.Encode(input).Count);

        var textParts = TextChunker.SplitPlainTextLines(
                        textDocument, chunkSize, chunkCounter);

        // With zero or negative overlap, the line-level split is returned unchanged.
        if (overlapTokens > 0)
        {
            textParts = TextChunker.SplitPlainTextParagraphs(
                textParts, chunkSize, overlapTokens, default, chunkCounter);
        }

        return textParts;
    }
}
