// Stand-in for the Citrix virtual channel to the agent in the session, which can't be had here,
// for local runs and tests: talks to a CitrixAgentStandIn over loopback TCP, one connection per
// command, one JSON line each way.
using System.Net.Sockets;
using BR.Remote.Client;
using BR.Remote.Commands;
using Newtonsoft.Json;

namespace CitrixAgent;

public sealed class LoopbackRemoteClient : IRemoteClient
{
    /// <summary>Connects to <paramref name="address"/>, a tcp://HOST:PORT address such as <see cref="CitrixAgentStandIn.Address"/>.</summary>
    public LoopbackRemoteClient(Uri address)
    {
        ArgumentNullException.ThrowIfNull(address);
        if (address.Scheme != "tcp" || address.Port <= 0)
        {
            throw new ArgumentException($"Expected a tcp://HOST:PORT address, got '{address}'.", nameof(address));
        }

        Address = address;
    }

    public Uri Address { get; }

    public async Task<RemoteMessage> SendAsync(RemoteMessage message, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(message);

        using var client = new TcpClient();
        await client.ConnectAsync(Address.Host, Address.Port, cancellationToken).ConfigureAwait(false);
        var stream = client.GetStream();
        using var reader = new StreamReader(stream, CitrixAgentStandIn.Utf8);
        using var writer = new StreamWriter(stream, CitrixAgentStandIn.Utf8) { AutoFlush = true };

        await writer.WriteLineAsync(JsonConvert.SerializeObject(message).AsMemory(), cancellationToken).ConfigureAwait(false);
        var line = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false)
                   ?? throw new IOException("The agent closed the connection without replying.");
        return JsonConvert.DeserializeObject<RemoteMessage>(line)
               ?? throw new IOException("The agent sent an empty reply.");
    }
}
