using System.Reflection;
using BR.Enums;

namespace BR.Core.Attributes
{
    /// <summary>
    /// A text read from a resource class (a .resx designer class) by the name of its property.
    /// </summary>
    public abstract class LocalizableAttribute : Attribute
    {
        protected LocalizableAttribute(string resourceKey, Type resourceType)
        {
            ResourceKey = resourceKey;
            ResourceType = resourceType;
        }

        public string ResourceKey { get; }

        public Type ResourceType { get; }

        public string? Value => ReadResource(ResourceType, ResourceKey);

        internal static string? ReadResource(Type resourceType, string key)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            return resourceType.GetProperty(key, flags)?.GetValue(null) as string ?? key;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class LocalizableScreenNameAttribute(string resourceKey, Type resourceType) : LocalizableAttribute(resourceKey, resourceType);

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class LocalizableDescriptionAttribute(string resourceKey, Type resourceType) : LocalizableAttribute(resourceKey, resourceType);

    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizableRepresentationAttribute(string resourceKey, Type resourceType) : LocalizableAttribute(resourceKey, resourceType);

    /// <summary>Where the activity sits in the activities panel, as "Group > Name".</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizablePathAttribute(string resourceKey, Type resourceType) : LocalizableAttribute(resourceKey, resourceType);

    /// <summary>One text per option of the activity, in option order.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizableOptionsDescriptionsAttribute(Type resourceType, params string[] resourceKeys) : Attribute
    {
        public string?[] Values => resourceKeys.Select(key => LocalizableAttribute.ReadResource(resourceType, key)).ToArray();
    }

    /// <summary>The names of the activity's options, in option order.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizableOptionListAttribute(Type resourceType, params string[] resourceKeys) : Attribute
    {
        public string?[] Values => resourceKeys.Select(key => LocalizableAttribute.ReadResource(resourceType, key)).ToArray();
    }

    /// <summary>An icon embedded in the assembly of <paramref name="type"/>.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ImageAttribute(Type type, string resourceName) : Attribute
    {
        public Type Type { get; } = type;

        public string ResourceName { get; } = resourceName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PlatformCompatibilityAttribute(params PlatformCompatibilityTypes[] platforms) : Attribute
    {
        public PlatformCompatibilityTypes[] Platforms { get; } = platforms;
    }

    /// <summary>Sort keys of the activity in the activities panel, one per level of its path.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PathIndexAttribute(params int[] indexes) : Attribute
    {
        public int[] Indexes { get; } = indexes;
    }

    /// <summary>The options of the activity in which the property is shown and set.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionsAttribute(params int[] options) : Attribute
    {
        public int[] Options { get; } = options;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IsRequiredAttribute(bool isRequired) : Attribute
    {
        public bool IsRequired { get; } = isRequired;
    }

    /// <summary>
    /// An output: after the step runs, the property's value is stored in the variable that the step
    /// names for it. <paramref name="isIn"/> says whether the property is also set before the run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IsOutAttribute(bool isOut, bool isIn) : Attribute
    {
        public bool IsOut { get; } = isOut;

        public bool IsIn { get; } = isIn;
    }

    /// <summary>The visual provider that picks elements for the property in the Studio.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VisualProviderAttribute(Type providerType) : Attribute
    {
        public Type ProviderType { get; } = providerType;
    }
}

namespace BR.Base.Attributes
{
    /// <summary>Marks the property that holds the id of the step a go-to jumps to.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GoToTargetSelectorAttribute : Attribute
    {
    }
}
