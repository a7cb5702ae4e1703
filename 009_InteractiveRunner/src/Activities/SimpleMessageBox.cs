using BR.Core;
using BR.Core.Attributes;
using BR.Model;
using Evvivio.Common.Extensions;
using Interactive.Runner.Properties;
using Splat;

namespace Activities.Interactive
{
    /// <summary>
    /// Step that shows a message to the user through the host's <see cref="IMessageBox"/> and
    /// waits until the user goes on or the timeout ends.
    /// </summary>
    [LocalizableScreenName(nameof(Resources.MessageBox_ScreenName), typeof(Resources))]
    [LocalizableDescription(nameof(Resources.MessageBox_Description), typeof(Resources))]
    [LocalizableRepresentation(nameof(Resources.MessageBox_Representation), typeof(Resources))]
    [LocalizablePath(nameof(Resources.MessageBox_Path), typeof(Resources))]
    public class SimpleMessageBox : Activity, IMessageBoxActivity
    {
        [LocalizableScreenName(nameof(Resources.MessageBox_Text_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MessageBox_Text_Description), typeof(Resources))]
        public string? Text { get; set; }

        [LocalizableScreenName(nameof(Resources.MessageBox_Title_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MessageBox_Title_Description), typeof(Resources))]
        public string? Title { get; set; }

        [LocalizableScreenName(nameof(Resources.MessageBox_Timeout_ScreenName), typeof(Resources))]
        [LocalizableDescription(nameof(Resources.MessageBox_Timeout_Description), typeof(Resources))]
        public int Timeout { get; set; }

        public override void Execute(int? optionID)
        {
            var messageBox = Locator.Current.GetRequiredService<IMessageBox>();
            // The box waits on the user in the background, so that stopping the run ends the step.
            Task.Run(() => messageBox.Execute(optionID, this)).WaitAsync(CancellationToken).GetAwaiter().GetResult();
        }
    }
}
