using System;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// Extension methods for observable generator.
/// </summary>
internal static class ObservableGeneratorExtensions
{
    /// <summary>
    /// Generates an instance of the event register that is used to register events.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    /// <param name="eventHost">The event host.</param>
    /// <returns>An instance of the event register that contains the operations.</returns>
    public static NullEvents Events<T>(this T eventHost) => default;
}

/// <summary>
/// Generates all the methods and extensions for a specific type.
/// This Attribute is used with the ObservableEvents Generator object.
/// </summary>
/// <seealso cref="Attribute" />
[AttributeUsage(AttributeTargets.Assembly)]
// ReSharper disable once InconsistentNaming
internal class GenerateStaticEventObservablesAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GenerateStaticEventObservablesAttribute"/> class.
    /// </summary>
    /// <param name="type">The type.</param>
    public GenerateStaticEventObservablesAttribute(Type type) => Type = type;

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public Type Type { get; }
}
