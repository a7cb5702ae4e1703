using System.Reflection;
using BR.Core.Attributes;

namespace BR.Core
{
    /// <summary>
    /// Base of every step that a robot runs. The engine sets the properties from the step's values
    /// and expressions, then calls <see cref="Execute"/> with the step's chosen option.
    /// </summary>
    public abstract class Activity
    {
        /// <summary>Cancelled when the run is stopped.</summary>
        public CancellationToken CancellationToken { get; internal set; }

        /// <summary>Writes to the log of the run this activity belongs to.</summary>
        public ActivityLogger Logger { get; internal set; } = new ActivityLogger(null);

        public abstract void Execute(int? optionID);

        /// <summary>
        /// The text shown for the step: the activity's localizable representation, else its screen name.
        /// </summary>
        public virtual string GetRepresentation(int? optionID)
        {
            var type = GetType();
            return type.GetCustomAttribute<LocalizableRepresentationAttribute>()?.Value
                   ?? type.GetCustomAttribute<LocalizableScreenNameAttribute>()?.Value
                   ?? type.Name;
        }
    }

    public class ActivityLogger
    {
        private readonly Action<string>? _write;

        internal ActivityLogger(Action<string>? write)
        {
            _write = write;
        }

        public void Debug(string message) => _write?.Invoke(message);
    }
}

namespace BR.Core
{
    /// <summary>An activity whose step holds child steps.</summary>
    public interface IContainerActivity
    {
    }
}

namespace BR
{
    /// <summary>A property of a step that has no usable value.</summary>
    public class PropertyException : Exception
    {
        public PropertyException(string propertyName, string message) : base(message)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        public static void ThrowIfNull(object? value, string propertyName)
        {
            if (value is null)
            {
                throw new PropertyException(propertyName, $"The property {propertyName} has no value.");
            }
        }
    }
}
