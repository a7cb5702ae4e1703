using BR.Engine;

namespace Studio.Assistive.Items;

/// <summary>A variable of a step's context as the variables list shows it; a double tap writes <see cref="SettableValue"/> into an expression.</summary>
public class VariableElement
{
    public VariableElement(ContextVariable variable)
    {
        Name = variable.Name;
        Type = variable.Type;
    }

    public string Name { get; }

    public Type Type { get; }

    /// <summary>The type as C# writes it, e.g. List&lt;String&gt;.</summary>
    public string TypeRepresentation => BR.TypeExtensions.Representation(Type);

    /// <summary>What is inserted into an expression to use the variable: its name.</summary>
    public string SettableValue => Name;
}
