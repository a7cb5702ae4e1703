/*
 * Attribute that can be applied once per class, is not inherited, and stores the contract name
 * passed to its constructor.
 */
using System;

namespace CitrixVisualProvider;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ObjectSerializerContractAttribute : Attribute {
    public string Contract {
        get;
    }

    public ObjectSerializerContractAttribute(string contract) {
        Contract = contract;
    }
}
