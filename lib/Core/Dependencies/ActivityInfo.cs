using BR.Core.Base;
using BR.Logic;

namespace BR.Dependencies
{
    /// <summary>What an editor needs to know of an activity to place it: its type and the siblings it must follow or precede.</summary>
    public interface IActivityInfo
    {
        /// <summary>The activity's full type name (for a step that runs no activity, the step's).</summary>
        string TypeName { get; }

        /// <summary>Full type names one of which must come before the activity in its container; empty when any may.</summary>
        IList<string> AllowedPrecedingSiblings { get; }

        /// <summary>Full type names one of which must come after the activity in its container; null when any may.</summary>
        IList<string>? AllowedSubsequentSiblings { get; }
    }
}

namespace BR.Dependencies.Builders
{
    public class ActivityInfo : IActivityInfo
    {
        private ActivityInfo(string typeName, IList<string> allowedPrecedingSiblings, IList<string>? allowedSubsequentSiblings)
        {
            TypeName = typeName;
            AllowedPrecedingSiblings = allowedPrecedingSiblings;
            AllowedSubsequentSiblings = allowedSubsequentSiblings;
        }

        public string TypeName { get; }

        public IList<string> AllowedPrecedingSiblings { get; }

        public IList<string>? AllowedSubsequentSiblings { get; }

        /// <summary>
        /// The info of the step's activity: an else-if or else branch must follow an if-true or
        /// else-if branch, a default case a case; other activities may stand anywhere.
        /// </summary>
        public static ActivityInfo? FromAbstractStep(AbstractStep step)
        {
            if (step is not ExecutableStep executable)
            {
                return new ActivityInfo(step.GetType().ToString(), Array.Empty<string>(), null);
            }

            var type = executable.ActivityType;
            IList<string> preceding = type == typeof(ElseIf) || type == typeof(IfFalse)
                ? new[] { typeof(IfTrue).ToString(), typeof(ElseIf).ToString() }
                : type == typeof(DefaultCase)
                    ? new[] { typeof(Case).ToString() }
                    : Array.Empty<string>();
            return new ActivityInfo(type.ToString(), preceding, null);
        }
    }
}
