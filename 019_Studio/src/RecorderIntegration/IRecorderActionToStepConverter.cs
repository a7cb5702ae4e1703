using System.Diagnostics.CodeAnalysis;
using BR.Logic;
using EVVIVIO.Recorder.Actions;

namespace Studio.RecorderIntegration;

/// <summary>Turns an action that the Recorder recorded into the step that repeats it.</summary>
public interface IRecorderActionToStepConverter
{
    /// <summary>False, with a null step, for an action (or a recorder mode) that no step repeats.</summary>
    bool TryConvert([NotNullWhen(true)] RecorderAction? action, [NotNullWhen(true)] out AbstractStep? step);
}
