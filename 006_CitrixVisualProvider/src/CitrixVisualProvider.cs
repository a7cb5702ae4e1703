/*
 * Builds a remote visual provider tagged with the "citrix" serializer contract. The parameterless
 * constructor calls two static helpers before the base constructor runs. One resolves the remote
 * client registered under "citrix" from Splat's current locator, and the other creates a message
 * factory, both handed to the remote base class.
 */
using System;
using BR.Remote.Client;
using BR.Remote.Commands;
using Evvivio.Common.Extensions;
using VisualProvider;
using VisualProvider.Remote;

namespace CitrixVisualProvider;

[ObjectSerializerContract("citrix")]
public class CitrixVisualProvider<TLocalProvider> : RemoteVisualProviderBase<TLocalProvider> where TLocalProvider : IVisualProvider {
    private const string CitrixContract = "citrix";

    public CitrixVisualProvider() : base(CreateHandshakeClient(), CreateMessageFactory()) { }

    private static IRemoteClient CreateHandshakeClient()
    {
        return Splat.Locator.Current.GetRequiredService<IRemoteClient>(CitrixContract);
    }

    private static IRemoteMessageFactory CreateMessageFactory()
    {
        // Each call builds a new factory whose messages are pinned to version 3.0, so instances do
        // not share one.
        var options = new RemoteMessageFactoryOptions
        {
            MessageVersion = new Version(3, 0)
        };
        return new RemoteMessageFactory(options);
    }
}
