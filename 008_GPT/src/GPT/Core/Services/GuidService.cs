using Embeddings.Models;
using System.Security.Cryptography;
using System.Text;

namespace GPT.Core.Services;

/// <summary>
/// Service for generating deterministic GUIDs based on document content, embeddings, and metadata.
/// </summary>
internal static class GuidService
{
    // Constants for magic numbers
    private const int DecimalPrecision = 3;

    /// <summary>
    /// Generates a deterministic GUID based on the document, its embeddings, and metadata.
    /// </summary>
    /// <param name="document">The document string.</param>
    /// <param name="embedding">The VectorEmbeddings object.</param>
    /// <param name="metadatas">The metadata dictionary.</param>
    /// <returns>A deterministic GUID.</returns>
    public static Guid GenerateDeterministicGuid(
        string document,
        IEnumerable<double> embedding,
        IReadOnlyDictionary<string, string>? metadatas)
    {
        // The hash input is the text bytes, then each embedding value, then the sorted metadata,
        // in that order. Changing the order changes every ID.
        var dataToHash = new List<byte>();

        //    Include document content
        var documentBytes = Encoding.UTF8.GetBytes(document ?? string.Empty);
        dataToHash.AddRange(documentBytes);

        //    Include all embedding values(rounded to 3 decimal places to reduce floating-point inconsistencies)
        foreach (var value in embedding)
        {
            // Embeddings that differ only beyond the third decimal get the same ID. For example,
            // 0.12349 and 0.12301 both become 0.123.
            var roundedValue = Math.Round(value, DecimalPrecision, MidpointRounding.ToEven);
            // BitConverter uses the machine's byte order, so the bytes hashed follow that order.
            var valueBytes = BitConverter.GetBytes(roundedValue);
            dataToHash.AddRange(valueBytes);
        }

        // Include all metadata key-value pairs(sorted to ensure consistent ordering)
        if (metadatas != null && metadatas.Count > 0)
        {
            // Ordinal sorting makes the ID independent of the dictionary's enumeration order.
            var sortedMetadata = metadatas.OrderBy(kv => kv.Key, StringComparer.Ordinal);
            foreach (var kvp in sortedMetadata)
            {
                var keyBytes = Encoding.UTF8.GetBytes(kvp.Key);
                dataToHash.AddRange(keyBytes);

                var valueBytes = Encoding.UTF8.GetBytes(kvp.Value);
                dataToHash.AddRange(valueBytes);
            }
        }

        // 3. Compute the hash (MD5)
        using var md5 = MD5.Create();
        // MD5 yields exactly 16 bytes, the length the Guid(byte[]) constructor requires.
        var hashBytes = md5.ComputeHash([.. dataToHash]);

        // 4. Generate and return the GUID
        return new Guid(hashBytes);
    }
}
