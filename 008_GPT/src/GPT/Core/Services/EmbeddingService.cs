/*
 * Produces one embedding per distinct, non-blank text fragment by calling the embedding engine
 * concurrently, and converts vectors between double and float forms. GenerateEmbeddingsAsync
 * collects results in a concurrent dictionary keyed by fragment text, so a repeated fragment keeps
 * the embedding stored first.
 */
using System.Collections.Concurrent;
using Embeddings;
using Embeddings.Models;


namespace GPT.Core.Services;

internal static class EmbeddingService
{
    public static async Task<IReadOnlyDictionary<string, VectorEmbeddings>> GenerateEmbeddingsAsync(
        IEmbeddingEngine embeddingEngine,
        IEnumerable<string> partitions,
        CancellationToken cancellationToken)
    {

        ArgumentNullException.ThrowIfNull(embeddingEngine);
        ArgumentNullException.ThrowIfNull(partitions);

        var result = new ConcurrentDictionary<string, VectorEmbeddings>();
        await Parallel.ForEachAsync(partitions, cancellationToken, async (partition, ct) =>
        {
            // A cancelled iteration returns without adding anything.
            if (ct.IsCancellationRequested) return;

            // Blank fragments are dropped, so the result can hold fewer entries than the input.
            if (string.IsNullOrWhiteSpace(partition)) return;

            // A null engine result throws, and the exception ends the whole parallel loop.
            var embedding = await embeddingEngine.GetEmbeddings(partition, ct)
                        ?? throw new InvalidOperationException(
                        $"EmbeddingEngine returned null for fragment: \"{partition}\"");

            // Se ja existe o texto no dicionario, nao adicionar um novo item
            // IE nao eh responsavel pela remocao de duplicados, mas sim o BD.
            result.AddOrUpdate(partition, embedding, (key, oldValue) => oldValue);
        });
        return result;
    }

    /// <summary>
    /// Narrowing to float loses precision, so ConvertToDouble does not give back the original
    /// doubles exactly.
    /// </summary>
    public static float[] ConvertToFloatArray(VectorEmbeddings vector)
        => vector.Select(d => (float)d).ToArray();

    public static IEnumerable<double> ConvertToDouble(float[] vector)
        => vector.Select(f => (double)f);

    public static IEnumerable<double> ConvertToDouble(ReadOnlyMemory<float> vector)
        => ConvertToDouble(vector.ToArray());
}
