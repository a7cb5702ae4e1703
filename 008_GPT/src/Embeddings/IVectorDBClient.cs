using Embeddings.Models;

namespace Embeddings;

/// <summary>
/// Represents a client for interacting with a vector database.
/// </summary>
public interface IVectorDBClient : IDisposable
{
    /// <summary>
    /// Adds a document to the vector database asynchronously.
    /// </summary>
    /// <param name="textDocument">The text document to be added.</param>
    /// <param name="chunkSize">The size of each chunk of the document.</param>
    /// <param name="overlappingChunkSize">The size of the overlap between chunks.</param>
    /// <param name="metadata">The metadata dictionary for the document.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task AddDocumentAsync(string textDocument, int chunkSize, int overlappingChunkSize,
        IReadOnlyDictionary<string, string> metadata, CancellationToken cancellationToken);

    /// <summary>
    /// Same as AddDocumentAsync without metadata; kept only so existing callers still compile.
    /// </summary>
    [Obsolete("This overload is obsolete and will be removed in a future release.")]
    Task AddDocument(string textDocument, int chunkSize, int overlappingChunkSize,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a document from the vector database asynchronously.
    /// </summary>
    /// <param name="id">The ID of the document to be deleted.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task DeleteDocument(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the vector database asynchronously based on a query text.
    /// </summary>
    /// <param name="queryText">The query text.</param>
    /// <param name="topK">The number of top results to retrieve.</param>
    /// <param name="metadataFilters">The metadata filter dictionary.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A list of vector database query results.</returns>
    Task<List<VectorDBQueryResult>> SearchAsync(string queryText, int topK,
        IDictionary<string, string> metadataFilters, CancellationToken cancellationToken);

    /// <summary>
    /// Same as SearchAsync without metadata filters; kept only so existing callers still compile.
    /// </summary>
    [Obsolete("This overload is obsolete and will be removed in a future release.")]
    Task<List<VectorDBQueryResult>> Query(string queryText, int topK,
        CancellationToken cancellationToken = default);
}
