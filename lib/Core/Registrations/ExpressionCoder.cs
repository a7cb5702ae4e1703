namespace BR.Engine
{
    /// <summary>Evaluates the C# expressions of steps; a service over <see cref="Coder"/>.</summary>
    public interface IExpressionCoder
    {
        /// <inheritdoc cref="Coder.ExecuteExpression"/>
        object? ExecuteExpression(string code, IEnumerable<string>? namespaces, Context context);
    }

    /// <summary>Roslyn scripting, through <see cref="Coder"/> and its cache of compiled expressions.</summary>
    public sealed class RoslynExpressionCoder : IExpressionCoder
    {
        public object? ExecuteExpression(string code, IEnumerable<string>? namespaces, Context context)
            => Coder.ExecuteExpression(code, namespaces, context);
    }
}
