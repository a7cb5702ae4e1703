/*
 * One vector-database search hit, carrying the stored content, its vector, metadata, id and
 * similarity score.
 */
using System;
using System.Collections.Generic;

namespace Embeddings.Models
{
    [Serializable]
    public struct VectorDBQueryResult
    {
        public Guid ID;
        public string Query;
        public double Similarity;
        public string Content;
        public VectorEmbeddings Embeddings;
        public IDictionary<string, string> Metadata;
    }
}
