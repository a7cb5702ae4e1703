/*
 * Turns text into vector embeddings, for a single string or for a list of strings in one call.
 */
using Embeddings.Models;

namespace Embeddings
{
    public interface IEmbeddingEngine
    {
        Task<VectorEmbeddings> GetEmbeddings(string text, CancellationToken cancellationToken = default);

        Task<List<VectorEmbeddings>> GetEmbeddings(List<string> list, CancellationToken cancellationToken = default);
    }
}
