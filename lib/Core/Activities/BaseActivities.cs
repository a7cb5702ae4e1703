using BR.Base.Attributes;
using BR.Core;
using BR.Core.Attributes;

namespace BR.Core.Base
{
    /// <summary>
    /// A child of a branching container (<see cref="If"/>, <see cref="Switch"/>). The engine runs
    /// the children of the first branch that is chosen and skips the rest.
    /// </summary>
    public abstract class BranchActivity : Activity, IContainerActivity
    {
        public abstract bool IsChosen(Activity container);

        public override void Execute(int? optionID)
        {
        }
    }

    /// <summary>Holds the branches <see cref="IfTrue"/>, any <see cref="ElseIf"/> and <see cref="IfFalse"/>.</summary>
    public class If : Activity, IContainerActivity
    {
        [IsRequired(true)]
        public bool Condition { get; set; }

        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "If [Condition]";
    }

    public class IfTrue : BranchActivity
    {
        public override bool IsChosen(Activity container) => container is If { Condition: true };

        public override string GetRepresentation(int? optionID) => "Then";
    }

    public class ElseIf : BranchActivity
    {
        [IsRequired(true)]
        public bool Condition { get; set; }

        public override bool IsChosen(Activity container) => Condition;

        public override string GetRepresentation(int? optionID) => "Else if [Condition]";
    }

    public class IfFalse : BranchActivity
    {
        public override bool IsChosen(Activity container) => true;

        public override string GetRepresentation(int? optionID) => "Else";
    }

    /// <summary>Runs the first <see cref="Case"/> whose value equals <see cref="Value"/>, else <see cref="DefaultCase"/>.</summary>
    public class Switch : Activity, IContainerActivity
    {
        public object? Value { get; set; }

        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "Switch";
    }

    public class Case : BranchActivity
    {
        public object? Value { get; set; }

        public override bool IsChosen(Activity container) => container is Switch s && Equals(s.Value, Value);

        public override string GetRepresentation(int? optionID) => "Case";
    }

    public class DefaultCase : BranchActivity
    {
        public override bool IsChosen(Activity container) => true;

        public override string GetRepresentation(int? optionID) => "Default";
    }

    /// <summary>Groups steps; they run in order.</summary>
    public class Container : Activity, IContainerActivity
    {
        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "Container";
    }

    /// <summary>
    /// Runs its <see cref="Try"/> branch; when a step in it fails, runs its <see cref="Catch"/>
    /// branch, where the variable <see cref="ExceptionVariable"/> holds the error.
    /// </summary>
    public class TryCatch : Activity, IContainerActivity
    {
        public const string ExceptionVariable = "exception";

        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "Try / catch";
    }

    public class Try : BranchActivity
    {
        public override bool IsChosen(Activity container) => true;

        public override string GetRepresentation(int? optionID) => "Try";
    }

    /// <summary>Runs only when a step of the <see cref="Try"/> branch beside it failed.</summary>
    public class Catch : BranchActivity
    {
        public override bool IsChosen(Activity container) => false;

        public override string GetRepresentation(int? optionID) => "Catch";
    }

    /// <summary>Leaves the container the step stands in; at the top of a script it ends the script.</summary>
    public class ReturnFromContainer : Activity
    {
        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "Return";
    }
}

namespace BR.BaseActivities
{
    /// <summary>Jumps to the step whose id is <see cref="GUID"/>.</summary>
    public class GoToStep : Activity
    {
        [GoToTargetSelector]
        [IsRequired(true)]
        public string? GUID { get; set; }

        /// <summary>Whether the jump is taken; read after <see cref="Execute"/>.</summary>
        public virtual bool IsJumpTaken => true;

        public override void Execute(int? optionID)
        {
        }

        public override string GetRepresentation(int? optionID) => "Go to [GUID]";
    }

    /// <summary>Jumps to the step whose id is <see cref="GoToStep.GUID"/> when <see cref="Condition"/> holds.</summary>
    public class ConditionalGoTo : GoToStep
    {
        [IsRequired(true)]
        public bool Condition { get; set; }

        public override bool IsJumpTaken => Condition;

        public override string GetRepresentation(int? optionID) => "Go to [GUID] if [Condition]";
    }
}
