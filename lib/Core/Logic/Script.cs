using BR.Engine;
using BR.Enums;
using BR.Logic.Steps;
using BR.Logic.Steps.Events;

namespace BR.Logic
{
    /// <summary>One script file: its parameters, the namespaces its expressions use and its step tree.</summary>
    public class Script
    {
        public Script()
        {
            Logic.StepManipulated += (_, e) =>
            {
                Renumber();
                OnLogicManipulation?.Invoke(this, e);
            };
        }

        /// <summary>Raised for every change made with <c>notify</c> set, anywhere in the step tree.</summary>
        public event EventHandler<StepManipulationEventArgs>? OnLogicManipulation;

        public AbstractStep Logic { get; } = new RootStep();

        /// <summary>The script's variables; those with a runner type are also its parameters.</summary>
        public List<Parameter> Parameters { get; } = new();

        public List<string> Namespaces { get; } = new();

        public IEnumerable<string>? AllNamespaces => Coder.DefaultNamespaces.Concat(Namespaces).Distinct();

        public void DeleteSteps(AbstractStep[] steps, bool notify)
        {
            var deleted = steps.Where(s => s.Parent != null).Select(s => new ManipulatedStep(s)).ToList();
            foreach (var step in steps)
            {
                step.Parent?.RemoveChild(step);
            }

            Renumber();
            if (notify && deleted.Count > 0)
            {
                var e = new DeleteStepsEventArgs { DeletededSteps = deleted };
                OnLogicManipulation?.Invoke(this, e);
            }
        }

        /// <summary>Sets <see cref="AbstractStep.GlobalIndex"/> of every step, depth-first from 1.</summary>
        public void Renumber()
        {
            var index = 0;
            foreach (var step in new Scripting.Base.ScriptWalker(this).AllSteps)
            {
                step.GlobalIndex = ++index;
            }
        }
    }

    /// <summary>A script variable or parameter.</summary>
    public class Parameter
    {
        public string Name { get; set; } = string.Empty;

        public Type Type { get; set; } = typeof(object);

        /// <summary>C# expression giving the value when none is passed in.</summary>
        public string? DefaultValueExpression { get; set; }

        /// <summary>The value passed in when the script is started; null when none is.</summary>
        public object? Value { get; set; }

        /// <summary>How the Runner offers the parameter; <see cref="ScriptParameterType.None"/> for a plain variable.</summary>
        public ScriptParameterType RunnerType { get; set; }
    }

    /// <summary>A project: its script files, one of which is the main one.</summary>
    public class Project
    {
        public string Name { get; set; } = string.Empty;

        public List<ProjectFile> Files { get; set; } = new();

        /// <summary>The version of the file format the project was saved in.</summary>
        public int FormatVersion { get; set; } = Savers.FileSaver.CurrentFormatVersion;

        /// <summary>The master project the project is uploaded to; null (and not saved) while it is linked to none.</summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MasterProjectLink? Master { get; set; }

        /// <summary>The folder the project was read from; not saved.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string? Directory { get; set; }
    }

    /// <summary>The link of a project to its master project.</summary>
    public class MasterProjectLink
    {
        /// <summary>The master project's id.</summary>
        public long Id { get; set; }

        /// <summary>The version last uploaded from the project; null before the first upload.</summary>
        public string? Version { get; set; }
    }

    public class ProjectFile
    {
        /// <summary>Relative to the project's folder.</summary>
        public string Path { get; set; } = string.Empty;

        public bool IsMain { get; set; }
    }

    public static class StepFactory
    {
        /// <summary>A step for the activity's type whose values are the activity's non-default property values.</summary>
        public static AbstractStep Create(object activityInstance)
        {
            var step = new ExecutableStep(activityInstance.GetType());
            foreach (var value in step.PropertyValues)
            {
                var current = value.Property.Info.GetValue(activityInstance);
                var type = value.Property.Type;
                var byDefault = type.IsValueType ? Activator.CreateInstance(type) : null;
                if (!Equals(current, byDefault))
                {
                    value.SetValue(current, false);
                }
            }

            return step;
        }

        public static AbstractStep Create(Type activityType) => new ExecutableStep(activityType);
    }
}

namespace BR.Logic.Scripting.Base
{
    /// <summary>The steps of a script in depth-first order, the root left out.</summary>
    public class ScriptWalker
    {
        public ScriptWalker(Script script)
        {
            Script = script;
            AllSteps = new List<AbstractStep>();
            Walk(script.Logic);
        }

        public Script Script { get; }

        public List<AbstractStep> AllSteps { get; }

        private void Walk(AbstractStep parent)
        {
            foreach (var child in parent.Childs)
            {
                AllSteps.Add(child);
                Walk(child);
            }
        }
    }
}

namespace BR.Logic.Steps
{
    /// <summary>A step that was added or deleted, with where it stood.</summary>
    public class ManipulatedStep
    {
        public ManipulatedStep(AbstractStep step)
        {
            Step = step;
            ParentStepId = step.Parent?.Id;
            Index = step.Index;
        }

        public AbstractStep Step { get; }

        public string? ParentStepId { get; }

        public int Index { get; }
    }
}

namespace BR.Logic.Steps.Events
{
    public class StepManipulationEventArgs : EventArgs
    {
        public bool IsGlobalEvent { get; set; }
    }

    public class AddStepsEventArgs : StepManipulationEventArgs
    {
        public List<ManipulatedStep> ManipulatedSteps { get; set; } = new();
    }

    public class DeleteStepsEventArgs : StepManipulationEventArgs
    {
        public List<ManipulatedStep> DeletededSteps { get; set; } = new();

        public IEnumerable<AbstractStep> Steps => DeletededSteps.Select(s => s.Step);
    }

    /// <summary>Several changes made as one, undone as one.</summary>
    public class ComplexStepManipulationEventArgs : StepManipulationEventArgs
    {
        public ComplexStepManipulationEventArgs(IEnumerable<StepManipulationEventArgs> manipulations)
        {
            Manipulations = manipulations.ToList();
        }

        public IReadOnlyList<StepManipulationEventArgs> Manipulations { get; }
    }

    /// <summary>Steps moved on the flowchart, each with where it stood before and after.</summary>
    public class FlowchartStepsDragEventArgs : StepManipulationEventArgs
    {
        public FlowchartStepsDragEventArgs(IEnumerable<FlowchartStepDragData> stepsData)
        {
            StepsData = stepsData.ToList();
        }

        public IReadOnlyList<FlowchartStepDragData> StepsData { get; }
    }

    /// <summary>One step's place before and after a flowchart drag; the maps hold a container's nested steps by id.</summary>
    public class FlowchartStepDragData
    {
        public AbstractStep? Step { get; set; }

        public int OldLocalIndex { get; set; }

        public int NewLocalIndex { get; set; }

        public string? OldParentStepID { get; set; }

        public string? NewParentStepID { get; set; }

        public System.Numerics.Vector2 OldPosition { get; set; }

        public System.Numerics.Vector2 NewPosition { get; set; }

        public Dictionary<string, System.Numerics.Vector2>? ChildStepsOldPositionMap { get; set; }

        public Dictionary<string, System.Numerics.Vector2>? ChildStepsNewPositionMap { get; set; }
    }

    /// <summary>A step's box resized on the flowchart.</summary>
    public class FlowchartStepResizeEventArgs : StepManipulationEventArgs
    {
        public FlowchartStepResizeEventArgs(AbstractStep step, float? oldWidth, float? oldHeight, float newWidth, float newHeight)
        {
            Step = step;
            OldWidth = oldWidth;
            OldHeight = oldHeight;
            NewWidth = newWidth;
            NewHeight = newHeight;
        }

        public AbstractStep Step { get; }

        public float? OldWidth { get; }

        public float? OldHeight { get; }

        public float NewWidth { get; }

        public float NewHeight { get; }
    }

    public class PropertyValueChangeEventArgs : StepManipulationEventArgs
    {
        public AbstractStep? Step { get; set; }

        public StepPropertyValue? StepPropertyValue { get; set; }

        public object? OldValue { get; set; }

        public object? NewValue { get; set; }

        public string? OldExpression { get; set; }

        public string? NewExpression { get; set; }

        public BR.XPath.XPathSettings? OldXPathSettings { get; set; }

        public BR.XPath.XPathSettings? NewXPathSettings { get; set; }
    }
}
