namespace BR.Engine.Helper
{
    /// <summary>
    /// Gives the code editors of the expressions a C# language host (completion, signature help,
    /// diagnostics as they type), when one is there. Without one the editors are plain text
    /// editors, and expressions are still checked when they are compiled
    /// (<see cref="Coder"/>).
    /// </summary>
    public interface IRoslynPadHostProvider
    {
        /// <summary>Whether a language host is there.</summary>
        bool IsAvailable { get; }

        /// <summary>The language host; null when <see cref="IsAvailable"/> is false.</summary>
        object? Host { get; }
    }

    /// <summary>No language host: the RoslynPad editor host is not part of this suite.</summary>
    public sealed class EmptyRoslynPadHostProvider : IRoslynPadHostProvider
    {
        public bool IsAvailable => false;

        public object? Host => null;
    }
}
