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
        private static readonly ConcurrentDictionary<string, ScriptRunner<object>> Compiled = new();

        public static IEnumerable<string> DefaultNamespaces { get; } = new[]
        {
            "System", "System.Collections.Generic", "System.IO", "System.Linq", "System.Text", "System.Threading.Tasks"
        };

        /// <summary>
        /// Evaluates <paramref name="code"/>. Throws <see cref="CompilationException"/> when it does
        /// not compile; an exception thrown by the expression itself is passed on as it is.
        /// </summary>
        public static object? ExecuteExpression(string code, IEnumerable<string>? namespaces, Context context)
        {
            var declarations = string.Concat(context.Variables.Select(v =>
                $"{TypeNames.CSharpName(v.Type)} {v.Name} = GetVariable<{TypeNames.CSharpName(v.Type)}>(\"{v.Name}\");\n"));
            var imports = (namespaces ?? DefaultNamespaces).Distinct().OrderBy(n => n).ToList();
            var source = declarations + "#line 1\n" + code;
            var key = string.Join(";", imports) + "\n" + source;

            var runner = Compiled.GetOrAdd(key, _ => Compile(source, imports));
            try
            {
                return runner(new ExpressionGlobals(context)).GetAwaiter().GetResult();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        private static ScriptRunner<object> Compile(string source, IEnumerable<string> imports)
        {
            var references = AppDomain.CurrentDomain.GetAssemblies()
                                      .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location));
            var options = ScriptOptions.Default.WithReferences(references).WithImports(imports);
            var script = CSharpScript.Create<object>(source, options, typeof(ExpressionGlobals));
            var errors = script.Compile().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
            if (errors.Count > 0)
            {
                throw new CompilationException(string.Join(Environment.NewLine, errors.Select(e => e.ToString())));
            }

            return script.CreateDelegate();
        }
    }

    /// <summary>What an expression sees besides its namespaces.</summary>
    public class ExpressionGlobals
    {
        private readonly Context _context;

        internal ExpressionGlobals(Context context)
        {
            _context = context;
        }

        public T GetVariable<T>(string name) => _context.Get(name) is T value ? value : default!;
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
