/*
 * Sends a message-box activity's text, title and timeout through a CommunicatorActivityClient,
 * tagged with this class's name, and discards the reply, so nothing is written back to the
 * activity.
 */
using BR.Core;
using BR.Model;

using Activities.Interactive;
using Runner.ActivitiesCommunication;

namespace Interactive.Runner
{
    public class MessageBox : IMessageBox
    {
        public void Execute(int? optionID, IMessageBoxActivity baseActivity)
        {
            var client = new CommunicatorActivityClient(".", ActivitiesCommunicator.PipeServerName);

            _ = client.Send(new CommunicatorMessage
            {
                Text = baseActivity.Text ?? string.Empty,
                Title = baseActivity.Title,
                Timeout = baseActivity.Timeout,
                TypeMessage = nameof(MessageBox)
            });
        }
    }
}
