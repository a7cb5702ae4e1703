using System.ComponentModel;
using System.Reactive.Linq;
using BR.Logic;
using BR.Recorder;
using Evvivio.Common.Extensions;
using EVVIVIO.Recorder.Options;
using Splat;
using Studio.DragDrop;
using Studio.Interactions;
using Studio.RecorderIntegration;

namespace Studio.ViewModels.ProjectScreen;

// The web recorder: the Recorder program records the user's clicks and typing in the browser, and
// they come back as steps of the active script.
public partial class ProjectScreenViewModel
{
    /// <summary>
    /// Runs the Recorder in its web mode, then puts the steps of the actions it sent into the document that was active
    /// when it started: after the last selected step, or at the end, as a paste does. A Recorder that can't be started
    /// or ends with an error is reported.
    /// </summary>
    private async Task RecordWebAsync(CancellationToken cancellationToken)
    {
        var document = ActiveDocument!;
        IReadOnlyList<EVVIVIO.Recorder.Actions.RecorderAction> actions;
        try
        {
            actions = await Locator.Current.GetRequiredService<IRecorderApp>().RecordAsync(
                new RecorderApplicationOptions { StartupRecorderPickerMode = RecorderOrPickerMode.Web }, cancellationToken);
        }
        catch (Exception e) when (e is InvalidOperationException or IOException or Win32Exception)
        {
            await MessageInteractions.Error.Handle(e);
            return;
        }

        var converter = Locator.Current.GetRequiredService<IRecorderActionToStepConverter>();
        var steps = new List<AbstractStep>();
        foreach (var action in actions)
        {
            if (converter.TryConvert(action, out var step))
            {
                steps.Add(step);
            }
        }

        if (steps.Count > 0)
        {
            var after = document.EditableSteps.OrderBy(s => s.GlobalIndex).LastOrDefault();
            document.HandleDrop(new StepDropData(steps, after, DropPosition.Down, false));
        }
    }
}
