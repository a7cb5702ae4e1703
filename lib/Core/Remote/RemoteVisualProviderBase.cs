using BR.Enums;
using BR.Remote.Client;
using BR.Remote.Commands;
using Newtonsoft.Json;

namespace VisualProvider.Remote
{
    /// <summary>
    /// A provider that has the picking done in a remote session: the agent there creates a
    /// <typeparamref name="TLocalProvider"/> and runs it.
    /// </summary>
    public abstract class RemoteVisualProviderBase<TLocalProvider> : IVisualProvider
        where TLocalProvider : IVisualProvider
    {
        private readonly IRemoteClient _client;
        private readonly IRemoteMessageFactory _factory;

        protected RemoteVisualProviderBase(IRemoteClient client, IRemoteMessageFactory factory)
        {
            ArgumentNullException.ThrowIfNull(client);
            ArgumentNullException.ThrowIfNull(factory);
            _client = client;
            _factory = factory;
        }

        /// <summary>
        /// The element picked in the remote session, or null when the user cancelled. Throws
        /// <see cref="InvalidOperationException"/> when the agent reports an error.
        /// </summary>
        public async Task<VisualElementData?> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken = default)
        {
            var command = _factory.CreateCommand(typeof(TLocalProvider), RemoteCommands.SelectElement, options);
            var reply = await _client.SendAsync(command, cancellationToken).ConfigureAwait(false)
                        ?? throw new InvalidOperationException("The remote agent sent no reply.");

            if (reply.Error is not null)
            {
                throw new InvalidOperationException(
                    $"The remote agent failed to run {command.Command} on {command.Provider}: {reply.Error}");
            }

            return reply.Result is null ? null : JsonConvert.DeserializeObject<VisualElementData>(reply.Result);
        }
    }
}
