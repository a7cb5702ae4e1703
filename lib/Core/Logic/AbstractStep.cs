using System.ComponentModel;
using System.Runtime.CompilerServices;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;

namespace BR.Logic
{
    /// <summary>
    /// A node of a script's step tree. Changes made with <c>notify</c> set are reported to the
    /// script (<see cref="Script.OnLogicManipulation"/>), where the Studio's undo and views listen.
    /// </summary>
    public abstract class AbstractStep : INotifyPropertyChanged
    {
        private readonly System.Collections.ObjectModel.ObservableCollection<AbstractStep> _childs = new();
        private bool _haveBreakPoint;
        private bool _enableStatus = true;
        private int _globalIndex;
        private System.Numerics.Vector2? _positionOnFlowchart;
        private float? _widthOnFlowchart;
        private float? _heightOnFlowchart;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raised by this step and, bubbling up, by its descendants.</summary>
        public event EventHandler<StepManipulationEventArgs>? StepManipulated;

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public AbstractStep? Parent { get; private set; }

        public IList<AbstractStep> Childs => _childs;

        /// <summary>Position among the parent's children.</summary>
        public int Index => Parent?._childs.IndexOf(this) ?? 0;

        /// <summary>Position in the whole script, counted depth-first from 1; set by the script.</summary>
        public int GlobalIndex
        {
            get => _globalIndex;
            internal set => SetField(ref _globalIndex, value);
        }

        public virtual bool CanHasChilds => false;

        /// <summary>Whether the step runs its children over and over (the flowchart draws such a container as a loop); no step here does.</summary>
        public virtual bool IsLoop => false;

        /// <summary>Whether the step can be dragged elsewhere (a branch stays in its container).</summary>
        public virtual bool IsDragable => Parent is not null;

        /// <summary>Whether the step can be deleted from the script: every step but the root.</summary>
        public virtual bool CanBeDeleted => Parent is not null;

        /// <summary>The activity types a container takes as children; null when it takes any.</summary>
        public virtual IEnumerable<Type>? AllowedChildren => null;

        /// <summary>Where the flowchart shows the step, relative to the canvas; null until it is placed.</summary>
        public System.Numerics.Vector2? PositionOnFlowchart
        {
            get => _positionOnFlowchart;
            private set => SetField(ref _positionOnFlowchart, value);
        }

        /// <summary>The width of the step's box on the flowchart; null until it is sized.</summary>
        public float? WidthOnFlowchart
        {
            get => _widthOnFlowchart;
            private set => SetField(ref _widthOnFlowchart, value);
        }

        /// <summary>The height of the step's box on the flowchart; null until it is sized.</summary>
        public float? HeightOnFlowchart
        {
            get => _heightOnFlowchart;
            private set => SetField(ref _heightOnFlowchart, value);
        }

        /// <summary>The id of the step a go-to jumps to; null for a step that jumps nowhere.</summary>
        public virtual string? GoToTargetId => null;

        public bool HaveBreakPoint
        {
            get => _haveBreakPoint;
            set => SetField(ref _haveBreakPoint, value);
        }

        /// <summary>A disabled step is skipped when the script runs.</summary>
        public bool EnableStatus
        {
            get => _enableStatus;
            set => SetField(ref _enableStatus, value);
        }

        public abstract string Representation { get; }

        /// <summary>
        /// The values the step gives its activity's properties (the Studio shows those that
        /// <see cref="Representation"/> names as "[PropertyName]"); empty for a step that runs no
        /// activity.
        /// </summary>
        public virtual IList<StepPropertyValue> PropertyValues => Array.Empty<StepPropertyValue>();

        /// <summary>The properties of the step's activity; empty for a step that runs no activity.</summary>
        public virtual IList<Property> Properties => Array.Empty<Property>();

        /// <summary>The values that are set on the activity before it runs.</summary>
        public IEnumerable<StepPropertyValue> InPropertyValues => PropertyValues.Where(v => v.Property.IsIn);

        /// <summary>The option of the activity the step runs; null for none, and always for a step that runs no activity.</summary>
        public virtual int? SelectedOptionId
        {
            get => null;
            set { }
        }

        /// <summary>The value of the named property; throws when the step has no such property.</summary>
        public virtual StepPropertyValue GetPropertyValue(string propertyName)
            => PropertyValues.FirstOrDefault(v => v.PropertyName == propertyName)
               ?? throw new PropertyException(propertyName, $"The step has no property {propertyName}.");

        public void SetPropertyValue(string propertyName, object? value) => GetPropertyValue(propertyName).SetValue(value, true);

        public void SetPropertyExpression(string propertyName, string? expression) => GetPropertyValue(propertyName).SetExpression(expression, true);

        public void SetPropertyXPathSettings(string propertyName, BR.XPath.XPathSettings? xPathSettings) => GetPropertyValue(propertyName).SetXPathSettings(xPathSettings, true);

        public void Add(AbstractStep child, bool notify) => Insert(_childs.Count, new[] { child }, notify);

        public void Insert(int index, IEnumerable<AbstractStep> children, bool notify)
        {
            if (!CanHasChilds)
            {
                throw new InvalidOperationException($"The step \"{Representation}\" cannot hold other steps.");
            }

            var added = children.ToList();
            foreach (var child in added)
            {
                child.Parent?.RemoveChild(child);
                child.Parent = this;
                _childs.Insert(index++, child);
            }

            if (notify)
            {
                RaiseStepManipulated(new AddStepsEventArgs { ManipulatedSteps = added.Select(s => new ManipulatedStep(s)).ToList() });
            }
        }

        /// <summary>
        /// The step's nearest enclosing "first nesting level": the script's root or a
        /// <see cref="BR.Core.Base.Container"/> group; a go-to links steps across such levels.
        /// </summary>
        public AbstractStep GetFirstNestingLevelParentStep()
        {
            var parent = Parent ?? this;
            while (parent.Parent is not null && !(parent is ExecutableStep { ActivityType: var type } && type == typeof(BR.Core.Base.Container)))
            {
                parent = parent.Parent;
            }

            return parent;
        }

        /// <summary>Places the step on the flowchart; with <paramref name="notifyScript"/> the move is reported as a drag.</summary>
        public void SetFlowchartStepPosition(System.Numerics.Vector2 position, bool notifyScript)
        {
            var oldPosition = PositionOnFlowchart;
            PositionOnFlowchart = position;
            if (notifyScript && oldPosition != position)
            {
                RaiseFlowchartStepsDragged(new[]
                {
                    new FlowchartStepDragData
                    {
                        Step = this,
                        OldLocalIndex = Index,
                        NewLocalIndex = Index,
                        OldParentStepID = Parent?.Id,
                        NewParentStepID = Parent?.Id,
                        OldPosition = oldPosition ?? position,
                        NewPosition = position,
                    },
                });
            }
        }

        /// <summary>Sizes the step's box on the flowchart; with <paramref name="notifyScript"/> the change is reported.</summary>
        public void SetFlowchartStepSize(float width, float height, bool notifyScript)
        {
            var e = new FlowchartStepResizeEventArgs(this, WidthOnFlowchart, HeightOnFlowchart, width, height);
            WidthOnFlowchart = width;
            HeightOnFlowchart = height;
            if (notifyScript && (e.OldWidth != width || e.OldHeight != height))
            {
                RaiseStepManipulated(e);
            }
        }

        /// <summary>Reports steps moved on the flowchart (and maybe to another container) as one change.</summary>
        public void RaiseFlowchartStepsDragged(IEnumerable<FlowchartStepDragData> stepsData)
            => RaiseStepManipulated(new FlowchartStepsDragEventArgs(stepsData));

        /// <summary>Reports changes already made with <c>notify</c> off as one change, undone as one.</summary>
        public void RaiseComplexStepManipulationEvent(ComplexStepManipulationEventArgs e) => RaiseStepManipulated(e);

        internal void RemoveChild(AbstractStep child)
        {
            if (_childs.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RaiseRepresentationChanged()
        {
            OnPropertyChanged(nameof(Representation));
            OnPropertyChanged(nameof(HaveErrors));
            OnPropertyChanged(nameof(ErrorString));
        }

        /// <summary>What the step is, as editors and messages name it, above its <see cref="Representation"/>: its activity's name.</summary>
        public virtual string Title => string.Empty;

        /// <summary>Why the step can't run as it is, one line a fault; empty when it can.</summary>
        public virtual string ErrorString => string.Empty;

        public bool HaveErrors => ErrorString.Length > 0;

        protected internal void RaiseStepManipulated(StepManipulationEventArgs e)
        {
            for (var step = this; step != null; step = step.Parent)
            {
                step.StepManipulated?.Invoke(this, e);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>The top of a script's step tree.</summary>
    public sealed class RootStep : AbstractStep
    {
        public override bool CanHasChilds => true;

        public override string Representation => "Script";
    }

    /// <summary>A note in the script; it is never run.</summary>
    public class CommentStep : AbstractStep
    {
        private string? _text;
        private bool _isCollapsed;

        public string? Text
        {
            get => _text;
            set
            {
                if (SetField(ref _text, value))
                {
                    RaiseRepresentationChanged();
                }
            }
        }

        public bool IsCollapsed
        {
            get => _isCollapsed;
            set => SetField(ref _isCollapsed, value);
        }

        public override string Representation => Text ?? string.Empty;
    }

    /// <summary>
    /// A step whose activity type could not be found when the script was read. It keeps what was
    /// read so that saving the script loses nothing, and running it fails.
    /// </summary>
    public class UnresolvedStep : AbstractStep
    {
        public UnresolvedStep(string typeName, Newtonsoft.Json.Linq.JObject data)
        {
            TypeName = typeName;
            Data = data;
        }

        public string TypeName { get; }

        internal Newtonsoft.Json.Linq.JObject Data { get; }

        public override string Representation => TypeName;
    }

    /// <summary>Sets a variable to the value of a C# expression.</summary>
    public class PropertySet : AbstractStep
    {
        private string? _variableName;
        private string? _expression;

        public string? VariableName
        {
            get => _variableName;
            set
            {
                if (SetField(ref _variableName, value))
                {
                    RaiseRepresentationChanged();
                }
            }
        }

        public string? Expression
        {
            get => _expression;
            set
            {
                if (SetField(ref _expression, value))
                {
                    RaiseRepresentationChanged();
                }
            }
        }

        public override string Representation => $"{VariableName} = {Expression}";

        public override string Title => "Set variable";

        public override string ErrorString => string.IsNullOrWhiteSpace(VariableName) ? $"{nameof(VariableName)} is not set." : string.Empty;
    }
}
