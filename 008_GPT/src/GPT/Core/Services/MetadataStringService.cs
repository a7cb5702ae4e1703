namespace GPT.Core.Services;

/// <summary>
/// Static utility class that encodes/decodes metadata as strings of
/// bracket-wrapped "key=value" tokens (also handles filter conversion).
/// </summary>
internal static class MetadataStringService
{
    /// <summary>
    /// A key or value that contains this text is split into separate tokens when parsed.
    /// </summary>
    private const string Separator = ";sep;";
    private const char TokenOpenBracket = '[';
    private const char TokenCloseBracket = ']';

    /// <summary>
    /// Formats a metadata dictionary into a single string, 
    /// with each key-value pair enclosed with brackets ("[" and "]"). 
    /// </summary>
    /// <param name="metadata">
    /// A dictionary of arbitrary metadata key-value pairs. If 
    /// null or empty, an empty string is returned.
    /// </param>
    /// <returns>
    /// A single string containing all metadata, or "" if 
    /// metadata is null or empty.
    /// </returns>
    public static string FormatMetadataAsString(IReadOnlyDictionary<string, string>? metadata)
    {
        // Null or empty metadata formats to "", which parses back to an empty dictionary.
        if (metadata == null || metadata.Count == 0)
        {
            return string.Empty;
        }

        // Build bracketed tokens
        var tokens = metadata.Select(kvp => FormatMetadataToken(kvp.Key, kvp.Value));
        // For example, {a:1, b:2} becomes "[a=1];sep;[b=2]". Pairs follow the dictionary's
        // enumeration order.
        return string.Join(Separator, tokens);
    }

    /// <summary>
    /// Converts a dictionary of metadata filters into a list of string tokens 
    /// of the form "[key=value]", preserving exact keys/values.
    /// </summary>
    /// <param name="filters">
    /// The dictionary of filters to convert into tokens.
    /// </param>
    /// <returns>
    /// A list of bracketed tokens, one per filter. Returns an empty list if 
    /// filters is null or empty.
    /// </returns>
    public static List<string> ExtractFilterTokens(IDictionary<string, string>? filters)
    {
        if (filters == null || filters.Count == 0)
        {
            return [];
        }
        // The tokens use the same "[key=value]" form that stored metadata uses.
        return filters.Select(kvp => FormatMetadataToken(kvp.Key, kvp.Value)).ToList();
    }

    /// <summary>
    /// Parses a metadata string (previously created by <see cref="FormatMetadataAsString"/>) 
    /// back into a <see cref="Dictionary{String, String}"/>. Only tokens of the form 
    /// "[key=value]" are recognized.
    /// </summary>
    /// <param name="metadataString">
    /// The string containing bracketed metadata.
    /// If null or whitespace, an empty dictionary is returned.
    /// </param>
    /// <returns>
    /// A case-sensitive dictionary of key-value pairs. Returns an empty dictionary 
    /// if metadataString is null/empty or if no valid tokens are found.
    /// </returns>
    public static IDictionary<string, string> ParseMetadataString(string? metadataString)
    {
        // Case-sensitive dictionary
        var results = new Dictionary<string, string>(StringComparer.Ordinal);

        if (string.IsNullOrWhiteSpace(metadataString))
        {
            return results;
        }

        // Split by ;sep;
        var tokens = metadataString.Split(Separator, StringSplitOptions.RemoveEmptyEntries);

        foreach (var rawToken in tokens)
        {
            // Whitespace around each token is ignored.
            var token = rawToken.Trim();
            if (token == null)
            {
                 continue;
            }
            var tokenLength = token.Length;
            if (tokenLength < 2 || token[0] != TokenOpenBracket)
            {
                continue;
            }
            // Both ends are stripped here. The closing bracket is checked below, and a token
            // without one is skipped.
            var inner = token[1..(tokenLength-1)];

            // "[]" has no content and is skipped.
            if (inner.Length == 0)
            {
                continue;
            }

            if (tokenLength <= 2 || token[tokenLength - 1] != TokenCloseBracket)
            {
                continue;
            }

            // The split is at the first '=', so "[a=b=c]" gives key "a" and value "b=c". "[=x]"
            // and "[a=]" are dropped, so empty keys or values do not survive a round trip.
            var eqIndex = inner.IndexOf('=');
            if (eqIndex <= 0 || eqIndex >= inner.Length - 1)
            {
                continue;
            }

            var key = inner[..eqIndex];
            var value = inner[(eqIndex + 1)..];

            // If a key appears more than once, the last value wins.
            results[key] = value;
        }

        return results;
    }

    /// <summary>
    /// Formats a single key-value pair as a bracketed token: "[key=value]".
    /// </summary>
    /// <param name="key">Metadata key (cannot be null).</param>
    /// <param name="value">Metadata value (cannot be null).</param>
    /// <returns>A string token representing a single metadata pair.</returns>
    private static string FormatMetadataToken(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(value);
        // Neither the key nor the value is escaped. Brackets, '=' or the separator inside them
        // change how the token parses.
        return $"[{key}={value}]";
    }
}
