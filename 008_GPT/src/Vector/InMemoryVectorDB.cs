/*
 * Keeps embedded text chunks in an in-memory list, ranks them by cosine similarity to a query
 * embedding, and saves or loads the list as JSON through an abstracted file system. Adding text
 * either embeds it whole or splits it into token chunks that are embedded in parallel. Each chunk
 * is stored under a GUID hashed from its text, embedding and metadata, so re-adding identical
 * content replaces the entry instead of duplicating it. Metadata is flattened to a bracketed
 * key=value string when stored and parsed back for filtering and results.
 */
using Embeddings;
using Embeddings.Models;
using GPT.Core.Services;
using Evvivio.Common.Extensions;
using SharpToken;
using Splat;
using System.Collections.Concurrent;
using System.IO.Abstractions;
using System.Text;
using System.Text.Json;

namespace Vector;

/// <summary>
/// Embedded representations of the parsed document.
/// </summary>
public struct Document
{
    /// <summary>
    /// Document ID
    /// </summary>
    public Guid ID { get; set; }

    public string PageContent { get; set; }

    public VectorEmbeddings Embeddings { get; set; }

    public List<int> Tokens { get; set; }
    /// <summary>
    /// Derived from Tokens, so it needs Tokens to be set; a default Document has a null list.
    /// </summary>
    public readonly int TokenSize => Tokens.Count;
    /// <summary>
    /// Holds the bracketed key=value string built by MetadataStringService, or an empty string when
    /// there was no metadata.
    /// </summary>
    public string? Metadata { get; set; }
}

[Serializable]
public class InMemoryVectorDB : IVectorDBClient, IDisposable
{
    private readonly IEmbeddingEngine _embeddingEngine;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Same tokenizer as TextChunkingService, used to store each chunk's token ids.
    /// </summary>
    private readonly GptEncoding _encoder = GptEncoding.GetEncoding("cl100k_base");
    /// <summary>
    /// Not readonly because LoadFromFile replaces the whole list.
    /// </summary>
    private List<Document> _documents;

    public InMemoryVectorDB(IEmbeddingEngine embeddingEngine)
        : this(embeddingEngine, fileSystem: default)
    {
    }

    public InMemoryVectorDB(
        IEmbeddingEngine embeddingEngine,
        IFileSystem? fileSystem = null,
        IEnumerable<Document>? initialDocuments = null)
    {
        _embeddingEngine = embeddingEngine;
        // Without an explicit file system, the one registered in the Splat locator is used.
        _fileSystem = fileSystem ?? Locator.Current.GetRequiredService<IFileSystem>();
        // Initial documents are copied into a new list, so later changes to the caller's sequence
        // do not reach the store.
        _documents = initialDocuments == null
                     ? new List<Document>()
                     : new List<Document>(initialDocuments);
    }

    public async Task AddDocumentAsync(
        string textDocument,
        int chunkSize,
        int overlappingChunkSize,
        IReadOnlyDictionary<string, string>? metadata,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(textDocument))
            throw new ArgumentOutOfRangeException(nameof(textDocument), textDocument, "Text document can't be empty!");

        // A chunk size of zero or less turns off chunking, and the whole text becomes one document
        // with one embedding.
        if (chunkSize <= 0)
        {
            var embeddings = await _embeddingEngine.GetEmbeddings(textDocument, cancellationToken);
            AddOrUpdateDocument(textDocument, embeddings, metadata);
            return;
        }

        // Duplicate chunk texts collapse into one fragment and blank chunks are dropped before
        // storing.
        var partitions = TextChunkingService.SplitTextIntoChunks(textDocument, chunkSize, overlappingChunkSize);
        var fragments = await EmbeddingService.GenerateEmbeddingsAsync(
                           _embeddingEngine, partitions, cancellationToken);

        // Documents are added on this thread after all parallel embedding calls finish, so the
        // list is not changed concurrently here.
        foreach (var (text, vectors) in fragments)
            AddOrUpdateDocument(text, vectors, metadata);
    }

    [Obsolete("This overload is obsolete and will be removed in a future release.")]
    public Task AddDocument(string textDocument, int chunkSize, int overlappingChunkSize, CancellationToken cancellationToken)
    {
        return AddDocumentAsync(textDocument, chunkSize, overlappingChunkSize, metadata: default, cancellationToken);
    }

    public Task DeleteDocument(Guid id, CancellationToken cancellationToken)
    {
        // Runs on the thread pool and removes at most the first document whose ID matches; the
        // token only stops the work from starting.
        return Task.Run(() =>
        {
            var docToDelete = _documents.Find(d => d.ID == id);
            _documents.Remove(docToDelete);
        }, cancellationToken);
    }

    public async Task<List<VectorDBQueryResult>> SearchAsync(
       string queryText,
       int topK,
       IDictionary<string, string>? metadataFilters,
       CancellationToken cancellationToken)
    {
        var queryEmbeddings = await _embeddingEngine.GetEmbeddings(queryText, cancellationToken);
        IEnumerable<Document> candidateDocuments = _documents;

        // Filters are combined with AND: a document passes only if each filter key exists in its
        // parsed metadata with an ordinally equal value. ToList evaluates this once, so the
        // parallel loop does not parse the metadata again.
        if (metadataFilters is { Count: > 0 })
        {
            candidateDocuments = candidateDocuments
                .Where(doc =>
                {
                    var docMetadata = MetadataStringService.ParseMetadataString(doc.Metadata);
                    return metadataFilters.All(filter =>
                        docMetadata.TryGetValue(filter.Key, out var value) &&
                        string.Equals(value, filter.Value, StringComparison.Ordinal));
                })
                .ToList();
        }

        // A concurrent bag is needed because the similarity loop runs on several threads; the sort
        // below restores an order.
        var similarityList = new ConcurrentBag<(Document Document, double Similarity)>();

        Parallel.ForEach(candidateDocuments, doc =>
        {
            var cs = CalculateVectorsSimilarity(doc.Embeddings, queryEmbeddings);
            similarityList.Add((doc, cs));
        });

        // Highest similarity comes first. A topK larger than the candidate count returns all
        // candidates, and a topK of zero or less returns none.
        return similarityList
            .OrderByDescending(s => s.Similarity)
            .Take(topK)
            .Select(s => new VectorDBQueryResult
            {
                ID = s.Document.ID,
                Content = s.Document.PageContent,
                Embeddings = s.Document.Embeddings,
                Query = queryText,
                Similarity = s.Similarity,
                Metadata = MetadataStringService.ParseMetadataString(s.Document.Metadata)
            })
            .ToList();
    }

    [Obsolete("This overload is obsolete and will be removed in a future release.")]
    public Task<List<VectorDBQueryResult>> Query(string queryText, int topK, CancellationToken cancellationToken = default)
    {
        return SearchAsync(queryText, topK, metadataFilters: default, cancellationToken);
    }

    public void SaveToFile(string filePath)
    {
        var fileInfo = _fileSystem.FileInfo.New(filePath);
        // Creates the parent folder first so the write does not fail on a new path.
        _fileSystem.Directory.CreateDirectory(fileInfo.Directory!.FullName);
        // The JSON includes the get-only TokenSize along with the settable properties.
        var json = JsonSerializer.Serialize(_documents);
        _fileSystem.File.WriteAllText(filePath, json, Encoding.UTF8);
    }

    public void LoadFromFile(string path)
    {
        var json = _fileSystem.File.ReadAllText(path, Encoding.UTF8);
        var documentFileOptions = new JsonSerializerOptions()
        {
            IgnoreReadOnlyProperties = true
        };

        // Replaces the whole in-memory list with the file's contents instead of merging with it.
        _documents = JsonSerializer.Deserialize<List<Document>>(json, documentFileOptions)!;
    }

    /// <summary>
    /// Only empties the list, and the instance can still be used afterwards.
    /// </summary>
    public void Dispose() => _documents.Clear();

    /// <summary>
    /// A read-only wrapper over the live list, so it shows later adds and deletes.
    /// </summary>
    internal IReadOnlyList<Document> GetDocuments() => _documents.AsReadOnly();

    private void AddOrUpdateDocument(string text, VectorEmbeddings embeddings, IReadOnlyDictionary<string, string>? metadata)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new ArgumentException("Text must not be null or whitespace.", nameof(text));

        var float32Array = EmbeddingService.ConvertToFloatArray(embeddings);
        // The ID hashes text, embedding and metadata, so the same chunk with different metadata
        // becomes a separate document.
        var documentId = GuidService.GenerateDeterministicGuid(text, embeddings, metadata);
        // Removing any entry with this ID first turns re-adding identical content into an update.
        _documents.RemoveAll(x => x.ID.Equals(documentId));
        var tokens = _encoder.Encode(text);
        // No metadata gives an empty string, which ParseMetadataString later turns into an empty
        // dictionary.
        var metaDataStr = MetadataStringService.FormatMetadataAsString(metadata);
        _documents.Add(new Document
        {
            ID = documentId,
            Tokens = tokens,
            PageContent = text,
            Embeddings = embeddings,
            Metadata = metaDataStr
        });
    }

    /// <summary>
    /// Cosine similarity, in the range -1 to 1. For example, v1=[1,0] and v2=[1,1] give 1/(1·√2) ≈
    /// 0.707.
    /// </summary>
    private static double CalculateVectorsSimilarity(IList<double> v1, IList<double> v2)
    {
        // More info: http://stackoverflow.com/questions/1746501/can-someone-give-an-example-of-cosine-similarity-in-a-very-simple-graphical-w

        var min = Math.Min(v1.Count, v2.Count);

        double dotProductOfValues = 0;
        double sumOfSquaresOfV1Values = 0;
        double sumOfSquaresOfV2Values = 0;

        // When the lengths differ, only the shared prefix is used, so the extra components of the
        // longer vector count in neither the dot product nor the norms.
        for (int n = 0; n < min; n++)
        {
            dotProductOfValues += v1[n] * v2[n];
            sumOfSquaresOfV1Values += Math.Pow(v1[n], 2.0);
            sumOfSquaresOfV2Values += Math.Pow(v2[n], 2.0);
        }

        // If either compared prefix is all zeros, this is 0/0 and yields NaN.
        return dotProductOfValues / (Math.Sqrt(sumOfSquaresOfV1Values) * Math.Sqrt(sumOfSquaresOfV2Values));
    }
}
