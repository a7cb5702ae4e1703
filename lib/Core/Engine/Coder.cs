using System.Collections.Concurrent;
using System.Reflection;
using CodeContractor.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;

namespace BR.Engine
{
    /// <summary>
    /// Evaluates the C# expressions of step properties with Roslyn scripting. The context's
    /// variables are in scope under their names and with their types.
    /// </summary>
    public static class Coder
    {
        private static readonly ConcurrentDictionary<string, Script<object>> Compiled = new();

        public static IEnumerable<string> DefaultNamespaces { get; } = new[]
        {
            "System", "System.Collections.Generic", "System.IO", "System.Linq", "System.Text", "System.Threading.Tasks"
        };

        /// <summary>
        /// Evaluates <paramref name="code"/>. A context variable the code assigns (as in "count = 5")
        /// takes its new value. Throws <see cref="CompilationException"/> when it does not compile;
        /// an exception thrown by the expression itself is passed on as it is.
        /// </summary>
        public static object? ExecuteExpression(string code, IEnumerable<string>? namespaces, Context context)
        {
            var script = GetScript(code, namespaces, context);
            var globals = new ExpressionGlobals(context);
            ScriptState<object> state;
            try
            {
                state = script.RunAsync(globals).GetAwaiter().GetResult();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }

            foreach (var variable in state.Variables)
            {
                if (globals.Read.TryGetValue(variable.Name, out var read) && !Equals(variable.Value, read))
                {
                    context.Set(variable.Name, variable.Type, variable.Value);
                }
            }

            return state.ReturnValue;
        }

        /// <summary>
        /// Compiles <paramref name="code"/> as <see cref="ExecuteExpression"/> would, without running
        /// it. Throws <see cref="CompilationException"/> when it does not compile; the message gives
        /// each error with its line and column in the code.
        /// </summary>
        public static void CheckExpression(string code, IEnumerable<string>? namespaces, Context context)
            => GetScript(code, namespaces, context);

        /// <summary>
        /// What can be written at <paramref name="caret"/> in <paramref name="text"/>: after a dot the
        /// members of what stands before it (a variable's or an expression's instance members, a
        /// type's static members, a namespace's types and namespaces), else every variable of the
        /// context, type and namespace in scope. One item a name, sorted by name; empty when nothing
        /// stands before the dot that has members.
        /// </summary>
        public static IReadOnlyList<CompletionSuggestion> GetComplitionList(string text, int caret, Context? context, IEnumerable<string>? namespaces)
        {
            text ??= string.Empty;
            context ??= new Context();
            caret = Math.Clamp(caret, 0, text.Length);
            var start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
            {
                start--;
            }

            var source = BuildSource(text, context, out var codeStart);
            var script = CSharpScript.Create<object>(source, CreateOptions(Imports(namespaces)), typeof(ExpressionGlobals));
            var compilation = script.GetCompilation();
            var tree = compilation.SyntaxTrees.Single();
            var model = compilation.GetSemanticModel(tree);
            var position = codeStart + start;
            var variables = context.Variables.Select(v => v.Name).ToHashSet();

            var dot = start - 1;
            while (dot >= 0 && char.IsWhiteSpace(text[dot]))
            {
                dot--;
            }

            IEnumerable<ISymbol> symbols;
            if (dot >= 0 && text[dot] == '.')
            {
                var left = tree.GetRoot().FindToken(codeStart + dot).Parent switch
                {
                    Microsoft.CodeAnalysis.CSharp.Syntax.MemberAccessExpressionSyntax access => (SyntaxNode)access.Expression,
                    Microsoft.CodeAnalysis.CSharp.Syntax.QualifiedNameSyntax name => name.Left,
                    _ => null
                };
                if (left is null)
                {
                    return Array.Empty<CompletionSuggestion>();
                }

                var symbol = model.GetSymbolInfo(left).Symbol;
                var type = model.GetTypeInfo(left).Type;
                symbols = symbol switch
                {
                    INamespaceSymbol ns => model.LookupNamespacesAndTypes(position, ns),
                    INamedTypeSymbol named when type is null || SymbolEqualityComparer.Default.Equals(named, type) && left is not Microsoft.CodeAnalysis.CSharp.Syntax.InvocationExpressionSyntax
                        => model.LookupStaticMembers(position, named),
                    _ when type is not null and not IErrorTypeSymbol
                        => model.LookupSymbols(position, type, includeReducedExtensionMethods: true).Where(s => !s.IsStatic || s is IMethodSymbol { MethodKind: MethodKind.ReducedExtension }),
                    _ => Enumerable.Empty<ISymbol>()
                };
            }
            else
            {
                // The script's own class holds the variables; its other members (the globals'
                // GetVariable) are the expression's plumbing, not its vocabulary.
                symbols = model.LookupSymbols(position)
                               .Where(s => s.ContainingType is not { IsScriptClass: true } || variables.Contains(s.Name))
                               .Where(s => s.ContainingType?.Name != nameof(ExpressionGlobals));
            }

            return symbols.Where(s => s.CanBeReferencedByName && !s.IsImplicitlyDeclared)
                          .GroupBy(s => s.Name)
                          .Select(g => Suggest(g.First(), g.Count(), variables, model, position))
                          .OrderBy(s => s.Text, StringComparer.OrdinalIgnoreCase)
                          .ToList();
        }

        private static CompletionSuggestion Suggest(ISymbol symbol, int overloads, HashSet<string> variables, SemanticModel model, int position)
        {
            var kind = symbol switch
            {
                IFieldSymbol { ContainingType.IsScriptClass: true } when variables.Contains(symbol.Name) => CompletionKind.Variable,
                INamespaceSymbol => CompletionKind.Namespace,
                ITypeSymbol => CompletionKind.Type,
                IMethodSymbol => CompletionKind.Method,
                IPropertySymbol => CompletionKind.Property,
                IFieldSymbol => CompletionKind.Field,
                IEventSymbol => CompletionKind.Event,
                _ => CompletionKind.Other
            };
            var description = symbol switch
            {
                IFieldSymbol { ContainingType.IsScriptClass: true } field => $"{field.Type.ToMinimalDisplayString(model, position)} {field.Name}",
                _ => symbol.ToMinimalDisplayString(model, position, SymbolDisplayFormat.MinimallyQualifiedFormat)
            };
            if (overloads > 1)
            {
                description += $" (+{overloads - 1})";
            }

            return new CompletionSuggestion(symbol.Name, kind, description);
        }

        private static Script<object> GetScript(string code, IEnumerable<string>? namespaces, Context context)
        {
            var imports = Imports(namespaces);
            var source = BuildSource(code, context, out _);
            var key = string.Join(";", imports) + "\n" + source;
            return Compiled.GetOrAdd(key, _ => Compile(source, imports));
        }

        private static List<string> Imports(IEnumerable<string>? namespaces)
            => (namespaces ?? DefaultNamespaces).Distinct().OrderBy(n => n).ToList();

        /// <summary>
        /// The context's variables declared with their types, then the code, whose lines are
        /// numbered from 1 (<paramref name="codeStart"/> is where it starts in the source).
        /// </summary>
        private static string BuildSource(string code, Context context, out int codeStart)
        {
            var declarations = string.Concat(context.Variables.Select(v =>
                $"{TypeNames.CSharpName(v.Type)} {v.Name} = GetVariable<{TypeNames.CSharpName(v.Type)}>(\"{v.Name}\");\n"));
            var prefix = declarations + "#line 1\n";
            codeStart = prefix.Length;
            return prefix + code;
        }

        private static ScriptOptions CreateOptions(IEnumerable<string> imports)
        {
            var references = AppDomain.CurrentDomain.GetAssemblies()
                                      .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location));
            return ScriptOptions.Default.WithReferences(references).WithImports(imports);
        }

        private static Script<object> Compile(string source, IEnumerable<string> imports)
        {
            var script = CSharpScript.Create<object>(source, CreateOptions(imports), typeof(ExpressionGlobals));
            var errors = script.Compile().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
            if (errors.Count > 0)
            {
                throw new CompilationException(string.Join(Environment.NewLine, errors.Select(e => e.ToString())));
            }

            return script;
        }
    }

    /// <summary>What a name offered by <see cref="Coder.GetComplitionList"/> stands for.</summary>
    public enum CompletionKind
    {
        Variable,
        Namespace,
        Type,
        Method,
        Property,
        Field,
        Event,
        Other
    }

    /// <summary>
    /// A name that can be written at the caret: <see cref="Text"/> is what is inserted,
    /// <see cref="Description"/> its signature (with the number of further overloads).
    /// </summary>
    public sealed record CompletionSuggestion(string Text, CompletionKind Kind, string Description);

    /// <summary>What an expression sees besides its namespaces.</summary>
    public class ExpressionGlobals
    {
        private readonly Context _context;

        internal ExpressionGlobals(Context context)
        {
            _context = context;
        }

        /// <summary>The values the expression's variables started with, by name.</summary>
        internal Dictionary<string, object?> Read { get; } = new();

        public T GetVariable<T>(string name)
        {
            var value = _context.Get(name) is T typed ? typed : default!;
            Read[name] = value;
            return value;
        }
    }

    internal static class TypeNames
    {
        /// <summary>The C# spelling of a type, as a declaration in an expression needs it.</summary>
        public static string CSharpName(Type type)
        {
            while (!type.IsVisible && type.BaseType != null)
            {
                type = type.BaseType;
            }

            if (type.IsArray)
            {
                return CSharpName(type.GetElementType()!) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }

            var name = type.FullName ?? type.Name;
            if (type.IsGenericType)
            {
                name = name[..name.IndexOf('`')];
                var arguments = type.GetGenericArguments().Select(CSharpName);
                return "global::" + name.Replace('+', '.') + "<" + string.Join(", ", arguments) + ">";
            }

            return "global::" + name.Replace('+', '.');
        }
    }
}

namespace CodeContractor.Exceptions
{
    /// <summary>C# code of a step that does not compile; the message lists the compiler's errors.</summary>
    public class CompilationException(string message) : Exception(message);
}
