/*
 * Wraps a type that must not be null and exposes its name, its namespace and a display string
 * built by TypesManager.
 */
using System;

namespace UI.Assistive;

public class TypeItem
{
    internal TypeItem(Type type)
    {
        Type = type ?? throw new ArgumentNullException(nameof(type));
    }

    public Type Type { get; }
    public string Name => Type.Name;
    public virtual string Representation => TypesManager.GetUserFriendlyName(Type);
    public string Namespace => Type.Namespace;
}
