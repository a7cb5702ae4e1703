/*
 * Execute hands the step itself, with its optionID unchanged, to the IInputBox that the Splat
 * locator gives, so the host's box works from this step's properties; the other properties only
 * carry the step's settings and answer.
 */
using BR.Core;
using BR.Core.Attributes;
using BR.Model;
using Evvivio.Common.Extensions;
using Interactive.Runner.Properties;
using Splat;

namespace Activities.Interactive
{
    /// <summary>
    /// Step that asks the user for a text or a file path through the host's
    /// <see cref="IInputBox"/> and puts the answer into <see cref="Result"/>.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.InputBox_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.InputBox_Description), typeof(Resources))]
    [LocalizableRepresentation(nameof(Resources.InputBox_Representation), typeof(Resources))]
    [LocalizablePath(nameof(Resources.InputBox_Path), typeof(Resources))]
    public class SimpleInputBox : Activity, IInputBoxActivity
    {
        [LocalizableScreenName(nameof(Resources.InputBox_Text_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.InputBox_Text_Description), typeof(Resources))]
        public string? Text { get; set; }

        [LocalizableScreenName(nameof(Resources.InputBox_Title_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.InputBox_Title_Description), typeof(Resources))]
        public string? Title { get; set; }

        [LocalizableScreenName(nameof(Resources.InputBox_Timeout_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.InputBox_Timeout_Description), typeof(Resources))]
        public int Timeout { get; set; }

        [LocalizableScreenName(nameof(Resources.InputBox_ShowFilePathChooser_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.InputBox_ShowFilePathChooser_Description), typeof(Resources))]
        public bool ShowFilePathChooser { get; set; }

        [LocalizableScreenName(nameof(Resources.InputBox_Result_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.InputBox_Result_Description), typeof(Resources))]
        [IsOut(true, false)]
        public string? Result { get; set; }

        /// <summary>
        /// The run's thread blocks until the box returns or the step's CancellationToken fires. On
        /// cancellation, WaitAsync throws OperationCanceledException out of the step while the
        /// box's task keeps running in the background. An exception thrown by the box comes out of
        /// GetResult unwrapped, not as an AggregateException.
        /// </summary>
        public override void Execute(int? optionID)
        {
            // Every call resolves the service again, so the step holds no box between runs.
            var inputBox = Locator.Current.GetRequiredService<IInputBox>();
            // The box waits on the user in the background, so that stopping the run ends the step.
            Task.Run(() => inputBox.Execute(optionID, this)).WaitAsync(CancellationToken).GetAwaiter().GetResult();
        }
    }
}
