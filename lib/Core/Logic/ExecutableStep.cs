using System.Reflection;
using BR.Core;
using BR.Core.Attributes;
using BR.Logic.Steps.Events;
using BR.XPath;

namespace BR.Logic
{
    /// <summary>A step that runs an activity with one of its options and its property values.</summary>
    public class ExecutableStep : AbstractStep
    {
        private int? _selectedOptionId;

        public ExecutableStep(Type activityType)
        {
            if (!typeof(Activity).IsAssignableFrom(activityType) || activityType.IsAbstract)
            {
                throw new ArgumentException($"{activityType} is not an activity.", nameof(activityType));
            }

            ActivityType = activityType;
            Properties = Property.ForType(activityType);
            PropertyValues = Properties.Select(p => new StepPropertyValue(this, p)).ToList();
        }

        public Type ActivityType { get; }

        public string ActivityScreenName
            => ActivityType.GetCustomAttribute<LocalizableScreenNameAttribute>()?.Value ?? ActivityType.Name;

        public override string Title => ActivityScreenName;

        /// <summary>The required properties of the selected option that have neither a value nor an expression.</summary>
        public override string ErrorString => string.Join(Environment.NewLine, PropertyValues
            .Where(v => v.Property.IsRequired && v.Property.IsIn && v.Property.IsUsedIn(SelectedOptionId)
                        && v.Value is null && string.IsNullOrWhiteSpace(v.Expression) && v.XPathSettings is null)
            .Select(v => $"{v.Property.ScreenName} is required."));

        public override bool CanHasChilds => typeof(IContainerActivity).IsAssignableFrom(ActivityType);

        /// <summary>The branches an <see cref="BR.Core.Base.If"/> or <see cref="BR.Core.Base.Switch"/> holds; null (any) for other containers.</summary>
        public override IEnumerable<Type>? AllowedChildren
            => ActivityType == typeof(BR.Core.Base.If) ? new[] { typeof(BR.Core.Base.IfTrue), typeof(BR.Core.Base.ElseIf), typeof(BR.Core.Base.IfFalse) }
             : ActivityType == typeof(BR.Core.Base.Switch) ? new[] { typeof(BR.Core.Base.Case), typeof(BR.Core.Base.DefaultCase) }
             : null;

        public override bool IsDragable => base.IsDragable && !typeof(BR.Core.Base.BranchActivity).IsAssignableFrom(ActivityType);

        /// <summary>How the activity's icon is read (see <see cref="ImageData"/>); null when it has none.</summary>
        public BR.Enums.ImageKind? ImageKind => ImageData switch
        {
            string => BR.Enums.ImageKind.Svg,
            byte[] => BR.Enums.ImageKind.Bitmap,
            _ => null,
        };

        /// <summary>
        /// The activity's icon, the resource its <see cref="ImageAttribute"/> names: SVG text for an
        /// .svg resource, else the bitmap's bytes; null when there is none.
        /// </summary>
        public object? ImageData => Images.GetOrAdd(ActivityType, ReadImage);

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, object?> Images = new();

        private static object? ReadImage(Type activityType)
        {
            if (activityType.GetCustomAttribute<ImageAttribute>() is not { } image
                || image.Type.Assembly.GetManifestResourceStream(image.ResourceName) is not { } stream)
            {
                return null;
            }

            using (stream)
            {
                if (image.ResourceName.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    return new StreamReader(stream).ReadToEnd();
                }

                using var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        public override int? SelectedOptionId
        {
            get => _selectedOptionId;
            set
            {
                if (SetField(ref _selectedOptionId, value))
                {
                    RaiseRepresentationChanged();
                }
            }
        }

        public override IList<Property> Properties { get; }

        public override IList<StepPropertyValue> PropertyValues { get; }

        /// <summary>The id of the step a go-to jumps to, held by the go-to target property.</summary>
        public override string? GoToTargetId
            => PropertyValues.FirstOrDefault(v => v.Property.IsGoToTargetSelector)?.Value as string;

        public override string Representation
        {
            get
            {
                try
                {
                    return ((Activity)Activator.CreateInstance(ActivityType)!).GetRepresentation(SelectedOptionId);
                }
                catch (Exception)
                {
                    return ActivityScreenName;
                }
            }
        }

        public override StepPropertyValue GetPropertyValue(string propertyName)
            => PropertyValues.FirstOrDefault(v => v.PropertyName == propertyName)
               ?? throw new PropertyException(propertyName, $"{ActivityType.Name} has no property {propertyName}.");

        public void SetPropertyValue(Property property, object? value) => SetPropertyValue(property.Name, value);

        internal void OnPropertyValueChanged(PropertyValueChangeEventArgs e, bool notify)
        {
            if (e.StepPropertyValue!.Property.IsGoToTargetSelector)
            {
                OnPropertyChanged(nameof(GoToTargetId));
            }

            RaiseRepresentationChanged();
            if (notify)
            {
                RaiseStepManipulated(e);
            }
        }
    }

    /// <summary>A settable property of an activity, as the Studio shows it and the engine sets it.</summary>
    public class Property
    {
        private static readonly Dictionary<Type, IList<Property>> Cache = new();

        private Property(PropertyInfo info)
        {
            Info = info;
            var outAttribute = info.GetCustomAttribute<IsOutAttribute>();
            IsOut = outAttribute?.IsOut == true;
            IsIn = !IsOut || outAttribute!.IsIn;
            Options = info.GetCustomAttribute<OptionsAttribute>()?.Options ?? Array.Empty<int>();
            IsRequired = info.GetCustomAttribute<IsRequiredAttribute>()?.IsRequired == true;
            IsGoToTargetSelector = info.GetCustomAttribute<BR.Base.Attributes.GoToTargetSelectorAttribute>() != null;
        }

        internal PropertyInfo Info { get; }

        public string Name => Info.Name;

        public string ScreenName => Info.GetCustomAttribute<LocalizableScreenNameAttribute>()?.Value ?? Name;

        public string? ShortDescription => Info.GetCustomAttribute<LocalizableDescriptionAttribute>()?.Value;

        public Type Type => Info.PropertyType;

        /// <summary>The type as C# writes it without namespaces, as the editors show it.</summary>
        public string TypeRepresentation => Type.Representation();

        public bool IsOut { get; }

        /// <summary>Whether the property is set before the activity runs.</summary>
        public bool IsIn { get; }

        public bool IsRequired { get; }

        public bool IsGoToTargetSelector { get; }

        /// <summary>The options in which the property is used; empty means all of them.</summary>
        public IList<int> Options { get; }

        public bool IsUsedIn(int? optionId) => Options.Count == 0 || (optionId is int id && Options.Contains(id));

        internal static IList<Property> ForType(Type activityType)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(activityType, out var properties))
                {
                    properties = activityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                             .Where(p => p.CanRead && p.CanWrite && p.SetMethod!.IsPublic
                                                         && p.DeclaringType != typeof(Activity)
                                                         && p.GetIndexParameters().Length == 0)
                                             .Select(p => new Property(p))
                                             .ToList();
                    Cache[activityType] = properties;
                }

                return properties;
            }
        }
    }

    /// <summary>
    /// What a step gives one property: a fixed value, or a C# expression evaluated when the step
    /// runs (the expression wins when it is not blank). For an output property it is the name of
    /// the variable that receives the result.
    /// </summary>
    public class StepPropertyValue
    {
        private readonly ExecutableStep _step;

        internal StepPropertyValue(ExecutableStep step, Property property)
        {
            _step = step;
            Property = property;
        }

        public Property Property { get; }

        public string PropertyName => Property.Name;

        /// <summary>
        /// The fixed value; setting it (as an editor does) is a change the script is told of. Setting
        /// the value it already has changes nothing, so an editor that writes back what it shows
        /// leaves the script unchanged.
        /// </summary>
        public object? Value
        {
            get => _value;
            set
            {
                if (!Equals(_value, value))
                {
                    SetValue(value, true);
                }
            }
        }

        private object? _value;

        public string? Expression { get; private set; }

        public XPathSettings? XPathSettings { get; private set; }

        public string? ScreenShotBase64 => XPathSettings?.ScreenShotBase64;

        /// <summary>Whether the value belongs to one of the activity's options (else it is one of its variables).</summary>
        public bool IsOption => Property.Options.Count > 0;

        /// <summary>For an output, the variable that receives it: the expression, else the value, as a name; null when neither names one.</summary>
        public string? OutVariableName
            => (string.IsNullOrWhiteSpace(Expression) ? Value as string : Expression.Trim()) is { } name && !string.IsNullOrWhiteSpace(name) ? name : null;

        public string? ValueRepresentation => string.IsNullOrWhiteSpace(Expression) ? Value?.ToString() : Expression;

        public void SetValue(object? value, bool notify)
        {
            var e = NewChangeArgs();
            _value = value;
            e.NewValue = value;
            _step.OnPropertyValueChanged(e, notify);
        }

        public void SetExpression(string? expression, bool notify)
        {
            var e = NewChangeArgs();
            Expression = expression;
            e.NewExpression = expression;
            _step.OnPropertyValueChanged(e, notify);
        }

        public void SetXPathSettings(XPathSettings? xPathSettings, bool notify)
        {
            var e = NewChangeArgs();
            XPathSettings = xPathSettings;
            e.NewXPathSettings = xPathSettings;
            _step.OnPropertyValueChanged(e, notify);
        }

        private PropertyValueChangeEventArgs NewChangeArgs() => new()
        {
            Step = _step,
            StepPropertyValue = this,
            OldValue = Value,
            NewValue = Value,
            OldExpression = Expression,
            NewExpression = Expression,
            OldXPathSettings = XPathSettings,
            NewXPathSettings = XPathSettings
        };
    }
}
