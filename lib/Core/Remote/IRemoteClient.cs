using BR.Remote.Commands;

namespace BR.Remote.Client
{
    /// <summary>The channel to the agent that runs in a remote session.</summary>
    public interface IRemoteClient
    {
        /// <summary>
        /// Sends one command to the agent and returns its reply. Throws when the agent can't be
        /// reached or does not reply; a command that failed on the agent's side comes back as a
        /// reply with <see cref="RemoteMessage.Error"/> set.
        /// </summary>
        Task<RemoteMessage> SendAsync(RemoteMessage message, CancellationToken cancellationToken);
    }
}
