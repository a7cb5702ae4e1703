using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CodeContractor.CodeAnalysis
{
    /// <summary>Reads the C# code of a step's expression without compiling it.</summary>
    public static class CSharpCodeAnalyzer
    {
        /// <summary>
        /// The simple names written in <paramref name="code"/> (variables, members, types), in the
        /// order they stand; the code is parsed as a script, so a bare expression is enough.
        /// </summary>
        public static IEnumerable<IdentifierNameSyntax> FindIdentifierNames(string code)
            => CSharpSyntaxTree.ParseText(code ?? string.Empty, CSharpParseOptions.Default.WithKind(Microsoft.CodeAnalysis.SourceCodeKind.Script))
                               .GetRoot()
                               .DescendantNodes()
                               .OfType<IdentifierNameSyntax>()
                               .Where(name => !name.IsMissing);
    }
}
