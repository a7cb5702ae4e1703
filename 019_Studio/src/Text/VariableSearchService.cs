using CodeContractor.CodeAnalysis;

namespace Studio.Text;

/// <summary>Finds and renames a variable in C# code: only whole names count, not parts of longer names or text in strings.</summary>
public class VariableSearchService
{
    /// <summary>How many times <paramref name="name"/> is written in <paramref name="text"/> as a name.</summary>
    public int CountInText(string? text, string name)
        => string.IsNullOrEmpty(text) ? 0 : CSharpCodeAnalyzer.FindIdentifierNames(text).Count(n => n.Identifier.ValueText == name);

    /// <summary><paramref name="text"/> with each name <paramref name="oldName"/> written as <paramref name="newName"/>.</summary>
    public string ReplaceInText(string text, string oldName, string newName)
    {
        // From the end, so that each span still points into the text being changed.
        foreach (var name in CSharpCodeAnalyzer.FindIdentifierNames(text)
                                               .Where(n => n.Identifier.ValueText == oldName)
                                               .OrderByDescending(n => n.Identifier.SpanStart))
        {
            text = text.Remove(name.Identifier.SpanStart, name.Identifier.Span.Length).Insert(name.Identifier.SpanStart, newName);
        }

        return text;
    }
}
