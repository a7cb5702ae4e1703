/*
 * Sends an input-box activity's text, title, timeout and file-chooser flag through a
 * CommunicatorActivityClient, then copies the text of the reply into the activity's Result.
 */
using Runner.ActivitiesCommunication;
using BR.Core;
using BR.Model;
using Activities.Interactive;


namespace Interactive.Runner
{
    public class InputBox : IInputBox
    {
        public void Execute(int? optionID, IInputBoxActivity baseActivity)
        {
            var client = new CommunicatorActivityClient(".", ActivitiesCommunicator.PipeServerName);

            // A null activity text is sent as an empty string, and TypeMessage is set to this
            // class's name.
            var result = client.Send(new CommunicatorMessage
            {
                Text = baseActivity.Text ?? string.Empty,
                Title = baseActivity.Title,
                Timeout = baseActivity.Timeout,
                IsSelectFile = baseActivity.ShowFilePathChooser,
                TypeMessage = nameof(InputBox)
            });

            baseActivity.Result = result.Text;
        }
    }
}
