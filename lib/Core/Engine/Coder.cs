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
            var declarations = string.Concat(context.Variables.Select(v =>
                $"{TypeNames.CSharpName(v.Type)} {v.Name} = GetVariable<{TypeNames.CSharpName(v.Type)}>(\"{v.Name}\");\n"));
            var imports = (namespaces ?? DefaultNamespaces).Distinct().OrderBy(n => n).ToList();
            var source = declarations + "#line 1\n" + code;
            var key = string.Join(";", imports) + "\n" + source;

            var script = Compiled.GetOrAdd(key, _ => Compile(source, imports));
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

        private static Script<object> Compile(string source, IEnumerable<string> imports)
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

            return script;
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
