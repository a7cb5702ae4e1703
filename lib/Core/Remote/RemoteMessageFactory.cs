using Newtonsoft.Json;

namespace BR.Remote.Commands
{
    /// <summary>Settings of a <see cref="RemoteMessageFactory"/>.</summary>
    public class RemoteMessageFactoryOptions
    {
        /// <summary>The version written into every message; the agent checks its major number.</summary>
        public Version MessageVersion { get; set; } = new(3, 0);
    }

    /// <summary>Builds the command messages sent to the agent in a remote session.</summary>
    public interface IRemoteMessageFactory
    {
        /// <summary>
        /// A message that asks the agent to run <paramref name="command"/> on a new instance of
        /// <paramref name="providerType"/>, with <paramref name="argument"/> serialized as JSON.
        /// </summary>
        RemoteMessage CreateCommand(Type providerType, string command, object? argument);
    }

    /// <summary>Builds command messages of the version given in its options.</summary>
    public class RemoteMessageFactory : IRemoteMessageFactory
    {
        private readonly RemoteMessageFactoryOptions _options;

        public RemoteMessageFactory(RemoteMessageFactoryOptions options)
        {
            ArgumentNullException.ThrowIfNull(options);
            ArgumentNullException.ThrowIfNull(options.MessageVersion, nameof(options.MessageVersion));
            _options = options;
        }

        public RemoteMessage CreateCommand(Type providerType, string command, object? argument)
        {
            ArgumentNullException.ThrowIfNull(providerType);
            ArgumentException.ThrowIfNullOrEmpty(command);

            return new RemoteMessage
            {
                Version = _options.MessageVersion.ToString(),
                Provider = $"{providerType.FullName}, {providerType.Assembly.GetName().Name}",
                Command = command,
                Argument = JsonConvert.SerializeObject(argument)
            };
        }
    }
}
